using System;
using System.Data.Common;
using System.Globalization;

namespace JaldeMex.HistorianConnector.Citect
{
    /// <summary>
    /// Builds and parses the connection string of a <see cref="TrendFilesReader" />: the folder
    /// holding the trend files and the cluster they belong to. A keyword that is not set reads as
    /// an empty string.
    /// </summary>
    public class TrendFilesConnectionStringBuilder : DbConnectionStringBuilder
    {
        public TrendFilesConnectionStringBuilder()
        {
        }

        public TrendFilesConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string Folder
        {
            get { return GetValue(TrendFilesConnectionStringKeywords.Folder); }
            set { this[TrendFilesConnectionStringKeywords.Folder] = value; }
        }

        public string Cluster
        {
            get { return GetValue(TrendFilesConnectionStringKeywords.Cluster); }
            set { this[TrendFilesConnectionStringKeywords.Cluster] = value; }
        }

        private string GetValue(string keyword)
        {
            return TryGetValue(keyword, out var value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : string.Empty;
        }
    }
}
