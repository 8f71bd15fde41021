namespace JaldeMex.Data.CitectClient.Native
{
    /// <summary>
    /// Defines the quality of a returned value for the <see cref="APICitectTrendData"/> structure.
    /// </summary>
    public enum CitectLastValueQuality
    {
        /// <summary>
        /// Value returned from the trend server was a bad quality value, Cicode or OPC has defined this value returned as bad.
        /// </summary>
        Bad,

        /// <summary>
        /// Value returned from the trend server was a good quality value, Cicode or OPC has defined this value returned as good.
        /// </summary>
        Good,

        /// <summary>
        /// Value returned from the trend server was a quality value which was not available, this may indicate cluster is disconnected.
        /// </summary>
        NotAvailable,

        /// <summary>
        /// Value returned from the trend server was a quality value was gated.
        /// </summary>
        Gated
    }
}
