/*
 * Declares a reader for runtime tag values, trend tags, trend samples and tag lists, on top of the
 * cluster lookups and table reads it inherits. Trend data can be requested by start and end time,
 * or by end time with a period, which adds display and data modes.
 */
namespace JaldeMex.Data.CitectClient
{
    using System;
    using System.Collections.Generic;

    public interface IRuntimeTagReader : IClusterReader, IBaseCitectConnection, IDisposable
    {
        ICitectConnection BaseConnection { get; }

        /// <summary>
        ///Reads the tags.
        /// </summary>
        IReadOnlyCollection<BasicTag> ReadTags();
        IReadOnlyCollection<BasicTag> ReadTags(string cluster);
        IReadOnlyCollection<BasicTag> ReadTags(string filter, string cluster);

        string ReadTag(string tag);
        void WriteTag(string tag, string value);

        IReadOnlyCollection<BasicTag> ReadTrendTags();
        IReadOnlyCollection<BasicTag> ReadTrendTags(string cluster);
        IReadOnlyCollection<BasicTag> ReadTrendTags(string filter, string cluster);

        IReadOnlyCollection<TrendRecord> ReadTrendData(
            string tag,
            string cluster,
            DateTimeOffset startTime,
            DateTimeOffset endTime,
            int sampleCount);

        IReadOnlyCollection<TrendRecord> ReadTrendData(
            string tag,
            string cluster,
            DateTimeOffset endTime,
            TimeSpan period,
            int sampleCount,
            TrendDisplayMode displayMode,
            TrendDataMode dataMode);

        /// <summary>
        /// Adds an instant trend switch and its own sample period to the end-time overload.
        /// </summary>
        IReadOnlyCollection<TrendRecord> ReadTrendData(
            string tag,
            string cluster,
            DateTimeOffset endTime,
            TimeSpan period,
            int sampleCount,
            TrendDisplayMode displayMode,
            TrendDataMode dataMode,
            bool instantTrend,
            TimeSpan samplePeriod);

        /// <summary>
        /// Creates the list in one of the two ListCreationMode values, Event or Lightweight.
        /// </summary>
        ICitectList CreateList(ListCreationMode mode);
    }
}
