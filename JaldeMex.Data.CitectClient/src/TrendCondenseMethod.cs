// # Trend Condense method 
namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// The Trend method for subsampling (or condensing) historical data.
    /// </summary>
    /// <remarks>
    /// The API with either Display Mode set to Step or Ratio returns all the data collected, which could be limited by the selected Sample size.
    /// </remarks>
    public enum TrendCondenseMethod
    {
        /// <summary>
        /// Average of the data within the interval.
        /// </summary>
        Mean = 0,

        /// <summary>
        /// Lowest value within the interval.
        /// </summary>
        Minimum,

        /// <summary>
        /// Highest value within the interval.
        /// </summary>
        Maximum,

        /// <summary>
        /// Last value within the interval.
        /// </summary>
        Newest
    }
}
