namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Identifies the components of the Citect runtime.
    /// </summary>
    public enum CitectRuntimeComponent
    {
        /// <summary>Alarm server.</summary>
        Alarm,

        /// <summary>Trend server.</summary>
        Trend,

        /// <summary>Report server.</summary>
        Report,

        /// <summary>Client.</summary>
        Client,

        /// <summary>Generic server.</summary>
        Server
    }
}
