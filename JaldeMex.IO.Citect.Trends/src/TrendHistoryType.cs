namespace JaldeMex.IO.Citect.Trends {
    /// <summary>
    /// Specifies the type of a trend history file.
    /// </summary>
    public enum TrendHistoryType {
        /// <summary>
        /// A periodic trend.
        /// </summary>
        Periodic = 0,
        /// <summary>
        /// An event trend.
        /// </summary>
        Event = 4,
        /// <summary>
        /// An unknown trend type.
        /// </summary>
        Unknown = 5
    }
}
