namespace JaldeMex.IO.Citect.Trends {
    /// <summary>
    /// Specifies the sample format of a trend history file.
    /// </summary>
    public enum TrendFormatType {
        /// <summary>
        /// Two byte samples.
        /// </summary>
        TwoByte = 0,
        /// <summary>
        /// Eight byte samples.
        /// </summary>
        EightByte = 1
    }
}
