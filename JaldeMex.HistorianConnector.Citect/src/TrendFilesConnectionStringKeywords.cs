/*
 * Holds the keywords Folder and Cluster as internal string constants.
 */
namespace JaldeMex.HistorianConnector.Citect
{
    static class TrendFilesConnectionStringKeywords
    {
        internal const string Folder = "Folder";
        internal const string Cluster = "Cluster";
    }
}
