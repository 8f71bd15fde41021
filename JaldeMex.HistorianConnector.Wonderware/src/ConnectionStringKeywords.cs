/*
 * Keyword texts that name each setting inside a connection string. They cover every setting that
 * has a default, plus storage, port, compression, throttling, buffer and timeout settings.
 */
namespace JaldeMex.HistorianConnector.Wonderware
{
    internal static class ConnectionStringKeywords
    {
        internal const string ConnectTimeout = "Connect Timeout";
        internal const string DataSource = "Data Source";
        internal const string Password = "Password";
        internal const string UserId = "User ID";
        internal const string StoreForwardPath = "Storage Path";
        internal const string StoreForwardFreeDisk = "Storage Free Space";
        internal const string Port = "Port";
        internal const string EnableCompression = "Enable Compression";
        internal const string ThrottlingBandwidth = "Throttling Bandwidth";
        internal const string BufferSize = "Buffer Size";
        /// <summary>
        /// The constant is named PacketTimeout, but the keyword text it holds is "Package Timeout",
        /// and that text is what a connection string must contain.
        /// </summary>
        internal const string PacketTimeout = "Package Timeout";
        internal const string StoreForwardMinDuration = "Store Forward Minimum Duration";
    }
}
