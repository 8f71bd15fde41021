/*
 * Writes trend samples as CSV text lines through one StreamWriter, opened on a file path or
 * wrapped around a caller's stream. The constructor's flag chooses both the header line and the
 * row shape, so WriteFileHeader should come before the WriteSample calls for the columns to match.
 * Dispose releases the writer, which also flushes any buffered rows.
 */
using System;
using System.IO;

namespace JaldeMex.IO.Citect.Trends
{
    /// <remarks>
    /// Writes TrendSampleSet data as a CSV file.
    /// </remarks>
    public class CsvTrendSampleStreamWriter : ITrendSampleWriter, IDisposable
    {
        /// <summary>
        /// Creates or overwrites the file at path, and this object owns the writer until Dispose.
        /// </summary>
        public CsvTrendSampleStreamWriter(String path, Boolean excludeInvalidSamples)
        {
            this.writer = new StreamWriter(path);
            this.excludeInvalidSamples = excludeInvalidSamples;
        }

        /// <summary>
        /// Disposing this object also disposes the wrapping StreamWriter, which closes the caller's
        /// stream.
        /// </summary>
        public CsvTrendSampleStreamWriter(Stream stream, Boolean excludeInvalidSamples)
        {
            this.writer = new StreamWriter(stream);
            this.excludeInvalidSamples = excludeInvalidSamples;
        }

        public void WriteFileHeader()
        {
            if (this.excludeInvalidSamples)
            {
                this.writer.WriteLine(Properties.Resource.Csv_Format_ExcludesInvalid);
            }
            else
            {
                this.writer.WriteLine(Properties.Resource.Csv_Format_All);
            }
        }

        
        public void WriteSample(TrendFileHeader header, TrendSample sample)
        {
            // Only the header argument is null-checked; the row content comes from the sample
            // alone.
            ThrowHelper.ThrowIfArgumentNull(header, "header");
            ThrowHelper.ThrowIfArgumentNull(sample, "sample");
            if (this.excludeInvalidSamples)
            {
                // Gated and not-available samples are omitted; only date, time and value are
                // written, so these rows match the shorter header.
                // Unquoted "/" and ":" take the culture's date and time separators.
                if (!sample.Gated && !sample.NotAvailable)
                    this.writer.WriteLine("{0:yyyy/MM/dd},{0:HH:mm:ss.fff},{1}", sample.EventTime, sample.Value);
            }
            else
            {
                // Every sample is written here, and the last two fields hold a resource message or
                // stay empty. For example, a gated but available sample ends with the value, then
                // the gated message, then an empty field.
                this.writer.WriteLine(
                    "{0:yyyy/MM/dd},{0:HH:mm:ss.fff},{1},{2},{3}",
                    sample.EventTime,
                    sample.Value,
                    sample.Gated ? Properties.Resource.Csv_Message_Gated : String.Empty,
                    sample.NotAvailable ? Properties.Resource.Csv_Message_NotAvailable : String.Empty);
            }
        }
        #region IDisposable Members
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing, and the writer is released only when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.writer != null)
                        this.writer.Dispose();
                }
                this.disposed = true;
            }
        }
        #endregion

        private readonly Boolean excludeInvalidSamples;
        private readonly StreamWriter writer;
        private Boolean disposed;

    }
}
