using System.Collections.Generic;

namespace JaldeMex.IO.Citect.Trends {
    /// <summary>
    /// Represents information about a trend history file.
    /// </summary>
    public sealed class TrendFileInfo {
        #region Constructors
        internal TrendFileInfo(TrendFileHeader header) {
            this.Header = header;
            // Starts with an empty, non-null sample list, so callers can enumerate Samples before
            // any samples have been assigned.
            this.Samples = new TrendSample[0];
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets the <see cref="TrendFileHeader"/> for this file.
        /// </summary>
        public TrendFileHeader Header { get; private set; }
        /// <summary>
        /// Gets the trend samples for this file.
        /// </summary>
        public IReadOnlyCollection<TrendSample> Samples { get; internal set; }
        #endregion
    }
}
