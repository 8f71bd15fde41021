using System;
using ServiceStack.DataAnnotations;
namespace JaldeMex.HistorianConnector
{
    /// <summary>
    /// Implements a trend tag for storage by a <see cref="ITagStore"/>.
    /// </summary>
    /// <remarks>See <see cref="IPersistedTrendTag"/> for full documentation</remarks>
    [Alias("TrendTag")]
    public class PersistedTrendTag : IPersistedTrendTag
    {
        /// <summary>
        /// Initializes a new instance of the PersistedTrendTag class.
        /// </summary>
        public PersistedTrendTag()
        {
        }

        /// <summary>
        /// Initializes a new instance of the PersistedTrendTag class.
        /// </summary>
        /// <param name="sourceName">Name of the source.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="cluster">The cluster.</param>
        /// <param name="oldestSampleTime">The oldest sample time.</param>
        /// <param name="lastSampleTime">The last sample time.</param>
        internal PersistedTrendTag(string sourceName, string tag, string cluster, DateTimeOffset oldestSampleTime, DateTimeOffset lastSampleTime)
        {
            this.SourceName = sourceName;
            this.Tag = tag;
            this.Cluster = cluster;
            this.OldestSampleTime = oldestSampleTime;
            this.LastSampleTime = lastSampleTime;
            // A new tag starts out with no sample retrieved, so its first rows are still to be
            // fetched.
            this.SampleRetrieved = false;
        }

        /// <summary>
        /// The ID of the trend tag.
        /// </summary>
        [AutoIncrement]
        [PrimaryKey]
        public long Id { get; set; }

        /// <summary>
        /// The name of the source for the trend tag.
        /// </summary>
        [StringLength(1024)]
        [Index]
        public string SourceName { get; set; }

        /// <summary>
        /// The name of the tag to be transferred.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// The name of the cluster to transfer.
        /// </summary>
        public string Cluster { get; set; }

        /// <summary>
        /// The oldest sample found for the tag.
        /// </summary>
        public DateTimeOffset OldestSampleTime { get; set; }

        /// <summary>
        /// The last sample transferred.
        /// </summary>
        public DateTimeOffset LastSampleTime { get; set; }

        /// <summary>
        /// Indicates whether the first rows of sample data has been retrieved.
        /// </summary>
        public bool SampleRetrieved { get; set; }
    }
}
