using System;

namespace JaldeMex.IO.Citect.Trends {
    /// <summary>
    /// Provides a writer for trend history samples.
    /// </summary>
    public interface ITrendSampleWriter : IDisposable {
        /// <summary>
        /// Writes file header content.
        /// </summary>
        /// <remarks>
        /// Must be called before writing a new header and samples. If a
        /// trend is already in progress this method has the effect of splitting the
        /// trend, with all previously written sample going to the previous file.
        /// </remarks>
        void WriteFileHeader();

        /// <summary>
        /// Writes a trend sample to the trend history file.
        /// </summary>
        /// <param name="header">The trend file header.</param>
        /// <param name="sample">The sample.</param>
        void WriteSample(TrendFileHeader header, TrendSample sample);
    }
}
