// # Trend Data mode 
namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// The mode for returning historical data.
    /// </summary>
    public enum TrendDataMode
    {
        /// <summary>
        /// Return all the raw data collected by the trend historian.
        /// </summary>
        FullTimestampPrecision = 0,

        /// <summary>
        /// Return collected data separated by time using the period and sample count to calculate the
        /// time spacing.
        /// </summary>
        /// <remarks>
        /// This option requires the condense method to be subsampling and not archiving, this means that the Condense Method is set to Step or Ratio.
        /// </remarks>
        OneTimestampPerInterval = 1
    }
}
