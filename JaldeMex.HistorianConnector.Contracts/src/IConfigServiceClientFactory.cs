/*
 * Creates config service clients for the connection name it exposes.
 */
namespace JaldeMex.HistorianConnector
{
    public interface IConfigServiceClientFactory
    {
		#region Properties

        string ConnectionName { get; }

		#endregion

		#region Methods

        IConfigServiceClient CreateClient();

		#endregion
    }
}
