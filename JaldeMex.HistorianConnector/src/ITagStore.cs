/*
 * Persistence for trend tags: find-or-create with initial sample times, batch update, and removal
 * by Id.
 */
namespace JaldeMex.HistorianConnector
{
    using System.Collections.Generic;

    public interface ITagStore
    {
        IPersistedTrendTag FindOrCreateTrendTag(string sourceName, string tag, string cluster, System.DateTimeOffset oldestSampleTime, System.DateTimeOffset lastSampleTime);

        void UpdateTrendTags(IEnumerable<IPersistedTrendTag> trendTags);

        void RemoveTrendTag(long id);
    }
}
