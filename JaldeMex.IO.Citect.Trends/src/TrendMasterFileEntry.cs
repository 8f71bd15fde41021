namespace JaldeMex.IO.Citect.Trends {
    /// <summary>
    /// Represents an entry in a trend history master file.
    /// </summary>
    public class TrendMasterFileEntry : CommonHeader {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrendMasterFileEntry"/> class.
        /// </summary>
        internal TrendMasterFileEntry() {
        }

        /// <summary>
        /// Gets the trend file name.
        /// </summary>
        /// <value>The file name.</value>
        public string FileName { get; internal set; }
    }
}
