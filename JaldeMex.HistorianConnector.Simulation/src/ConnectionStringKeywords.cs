/*
 * Keys of a trend simulation connection string, which the builder matches without regard to case.
 */
namespace JaldeMex.HistorianConnector.Simulation
{
    internal static class ConnectionStringKeywords
    {
        internal const string TagCount = "Tags";
        /// <summary>
        /// Values for this key and Sample Interval are parsed as invariant-culture TimeSpan text,
        /// such as "00:00:15".
        /// </summary>
        internal const string GenerationTimeSpan = "Time Range";
        internal const string Maximum = "Maximum";
        internal const string Minimum = "Minimum";
        internal const string Prefix = "Prefix";
        internal const string SampleInterval = "Sample Interval";
        internal const string Steps = "Steps";
    }
}
