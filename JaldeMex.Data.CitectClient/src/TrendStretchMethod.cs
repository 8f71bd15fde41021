// # Trend Stretch method 
namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// The stretching method for subsampling historical data.
    /// </summary>
    public enum TrendStretchMethod
    {
        /// <summary>
        /// When trend API retrieval is used and Display Mode is set to Step, and data is unavailable for one of the timestamps, data from the previous time stamp is returned.
        /// </summary>
        Step = 0,

        /// <summary>
        /// When trend API retrieval is used and Display Mode is set to Ratio, data at all time stamps is interpolated. So, for example, it can be used to achieve 0% and 100% values.
        /// </summary>
        Ratio = 1,

        /// <summary>
        /// When data is not known (e.g. as trend first starts) the API may show a Null.
        /// </summary>
        Raw = 2
    }
}
