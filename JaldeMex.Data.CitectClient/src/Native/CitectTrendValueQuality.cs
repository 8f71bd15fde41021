namespace JaldeMex.Data.CitectClient.Native
{
    /// <summary>
    /// Defines the quality of a returned value for the <see cref="APICitectTrendEvent"/> structure.
    /// </summary>
    public enum CitectTrendValueQuality
    {
        /// <summary>
        /// Value returned from the trend server was a bad quality value, Cicode or OPC has defined this value returned as bad.
        /// </summary>
        Bad,

        /// <summary>
        /// Value returned from the trend server was a good quality value, Cicode or OPC has defined this value returned as good.
        /// </summary>
        Good
    }
}
