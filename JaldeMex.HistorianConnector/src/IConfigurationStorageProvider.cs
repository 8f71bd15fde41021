/*
 * Reads and writes string configuration values by key; writes return a bool.
 */
namespace JaldeMex.HistorianConnector
{
    public interface IConfigurationStorageProvider
    {
        string ReadConfig(string key);

        bool WriteConfig(string key, string value);
    }
}
