/*
 * Default values paired by name with the connection string keywords declared alongside them.
 */
namespace JaldeMex.HistorianConnector.Wonderware
{
    internal static class ConnectionStringDefaults
    {
        internal const int ConnectTimeout = 15;
        internal const string DataSource = "";
        internal const string Password = "";
        internal const string UserId = "";
    }
}
