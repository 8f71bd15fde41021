// #Trend Ordering method 
namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Defines the possible orders when returning historical data.
    /// </summary>
    public enum TrendOrderingMethod
    {
        /// <summary>
        /// Order of returned trend samples; the values are passed to the runtime.
        /// </summary>
        OldestToNewest = 0,

        /// <summary>
        /// Newest sample first.
        /// </summary>
        NewestToOldest = 1
    }
}
