/*
 * Holds the XML namespace string shared by the serialization contracts.
 */
namespace JaldeMex.HistorianConnector.Contracts
{
	public static class SerializationContracts
	{
		public const string Namespace	= "http://schema.vendor.example/scada/connectors/v1";
	}
}
