/*
 * The stored form of a trend tag: a fixed Id, its names, and the sample times and retrieved flag
 * that TrendTagManager writes.
 */
namespace JaldeMex.HistorianConnector
{
    using System;

    public interface IPersistedTrendTag
    {
        long Id { get; }

        string SourceName { get; set; }

        string Tag { get; set; }

        string Cluster { get; set; }

        DateTimeOffset OldestSampleTime { get; set; }

        DateTimeOffset LastSampleTime { get; set; }

        bool SampleRetrieved { get; set; }
    }
}
