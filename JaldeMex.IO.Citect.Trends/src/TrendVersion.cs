namespace JaldeMex.IO.Citect.Trends {
    /// <summary>
    /// Specifies the version of a trend history file.
    /// </summary>
    public enum TrendVersion {
        /// <summary>
        /// The original two byte format.
        /// </summary>
        TwoByteOriginal = 0,
        /// <summary>
        /// The two byte format before version 5.00.
        /// </summary>
        TwoBytePreV500 = 1,
        /// <summary>
        /// The two byte format of version 5.00.
        /// </summary>
        TwoByteV500 = 2,
        /// <summary>
        /// The two byte format of version 5.31.
        /// </summary>
        TwoByteV531 = 3,
        /// <summary>
        /// The eight byte format of version 5.31.
        /// </summary>
        EightByteV531 = 4,
        /// <summary>
        /// The two byte format of version 6.00.
        /// </summary>
        TwoByteV600 = 5,
        /// <summary>
        /// The eight byte format of version 6.00.
        /// </summary>
        EightByteV600 = 6,
        /// <summary>
        /// An invalid version.
        /// </summary>
        Invalid = 7
    }
}
