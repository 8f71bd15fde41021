namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Defines identifiers for Citect server types.
    /// </summary>
    public enum CitectServerType
    {
        /// <summary>Alarm server.</summary>
        Alarm = 0,

        /// <summary>Trend server.</summary>
        Trend = 1,

        /// <summary>Report server.</summary>
        Report = 2
    }
}
