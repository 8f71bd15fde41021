/*
 * Versioned setting contract: each implementer reports the schema version it follows.
 */
namespace JaldeMex.HistorianConnector.Contracts
{
	public interface ISetting
	{
		uint SchemaVersion { get; }
	}
}
