namespace JaldeMex.IO.Citect.Trends {
    /// <summary>
    /// Represents a trend master file header that is part of the master file entry.
    /// </summary>
    public sealed class TrendMasterFileHeader {
        /// <summary>
        /// Initializes a new instance of the <see cref="TrendMasterFileHeader"/> class.
        /// </summary>
        internal TrendMasterFileHeader() {
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title { get; internal set; }
        /// <summary>
        /// Gets the trend version.
        /// </summary>
        public TrendVersion Version { get; internal set; }
        /// <summary>
        /// Gets the maximum number of files supported by the master file.
        /// </summary>
        public short MaximumFiles { get; internal set; }
        /// <summary>
        /// Gets the count of files that are saved in the master file.
        /// </summary>
        public short Count { get; internal set; }
        /// <summary>
        /// Gets the number of files that should be prepared during off peak usage.
        /// </summary>
        public short AddOnCount { get; internal set; }
    }
}
