namespace JaldeMex.HistorianConnector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// An implementation of the <see cref="ITagStore"/> that stores trend tags in memory only.
    /// </summary>
    public class InMemoryTagStore : ITagStore
    {
        /// <summary>
        /// Tags are keyed by source name, so each source maps to one tag no matter which tag or
        /// cluster is passed in.
        /// </summary>
        private readonly Dictionary<string, IPersistedTrendTag> tags = new Dictionary<string, IPersistedTrendTag>();
        private long nextTrendTagId;

        /// <summary>
        /// Initializes a new instance of the <see cref="InMemoryTagStore"/> class.
        /// </summary>
        public InMemoryTagStore()
        {
            // Ids start at 1 and grow by one for each new tag; a removed tag's id is never reused.
            this.nextTrendTagId = 1;
        }

        /// <summary>
        /// Finds an existing <see cref="IPersistedTrendTag" /> or creates a new one if it does not already exist.
        /// </summary>
        /// <param name="sourceName">Name of the source.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="cluster">The cluster.</param>
        /// <param name="oldestSampleTime">The oldest sample time.</param>
        /// <param name="lastSampleTime">The last sample time.</param>
        /// <returns>A <see cref="IPersistedTrendTag" /> with the specified details.</returns>
        public IPersistedTrendTag FindOrCreateTrendTag(string sourceName, string tag, string cluster, DateTimeOffset oldestSampleTime, DateTimeOffset lastSampleTime)
        {
            IPersistedTrendTag persistedTagResult;
            // The lookup, the id and the new entry are all under one lock, so two threads asking
            // for the same new source get the same tag.
            lock (this.tags)
            {
                if (!this.tags.TryGetValue(sourceName, out persistedTagResult))
                {
                    persistedTagResult = new PersistedTrendTag(sourceName, tag, cluster, oldestSampleTime, lastSampleTime);
                    ((PersistedTrendTag)persistedTagResult).Id = this.nextTrendTagId;
                    ++this.nextTrendTagId;
                    this.tags[sourceName] = persistedTagResult;
                }
            }

            return persistedTagResult;
        }

        /// <summary>
        /// Updates the trend tags.
        /// </summary>
        /// <param name="trendTags">The trend tags.</param>
        public void UpdateTrendTags(IEnumerable<IPersistedTrendTag> trendTags)
        {
            // no-op
        }

        /// <summary>
        /// Removes a trend tag by id.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public void RemoveTrendTag(long id)
        {
            // This is a linear scan over all tags; a missing id is ignored silently.
            lock (this.tags)
            {
                var tagToRemove = this.tags.Values.FirstOrDefault(t => t.Id == id);
                if (tagToRemove != null)
                {
                    this.tags.Remove(tagToRemove.SourceName);
                }
            }
        }
    }
}
