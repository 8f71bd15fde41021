/*
 * Names the keys of connection string entries as constant strings that only this assembly can see.
 */
namespace JaldeMex.Data.CitectClient
{
    internal static class ConnectionStringKeywords
    {
        internal const string ConnectTimeout = "Connect Timeout";

        internal const string DataSource = "Data Source";

        internal const string DisplayMode = "Display Mode";

        /// <summary>
        /// Written in lower case, unlike the other keys.
        /// </summary>
        internal const string Culture = "culture";

        internal const string Password = "Password";

        internal const string TimeZone = "Time Zone";

        internal const string UserId = "User ID";

        internal const string MaxThreads = "Max Threads";
    }
}
