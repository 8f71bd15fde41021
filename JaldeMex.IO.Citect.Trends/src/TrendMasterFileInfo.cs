using System.Collections.Generic;
using JaldeMex.Collections.Generic;

namespace JaldeMex.IO.Citect.Trends {
    /// <summary>
    /// Represent information about a trend history master file.
    /// </summary>
    public sealed class TrendMasterFileInfo {
        #region Constructors
        internal TrendMasterFileInfo(TrendMasterFileHeader header, IReadOnlyCollection<TrendMasterFileEntry> entries) {
            this.Header = header;
            // Entries keeps the collection as given; ReadMasterFileEntries hands in a list already
            // ordered by StartTime, so ordering depends on that caller.
            this.Entries = entries;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets the <see cref="TrendMasterFileHeader"/> for this file.
        /// </summary>
        public TrendMasterFileHeader Header { get; private set; }
        /// <summary>
        /// Gets the entries for this file.
        /// </summary>
        public IReadOnlyCollection<TrendMasterFileEntry> Entries { get; internal set; }
        #endregion
    }
}
