/*
 * Tracks trend tags through bulk add or update, per-tag status, key and start-time changes, and a
 * flush pass that StartOfPotentialTrendUpdates and ProcessTrendUpdates bracket.
 */
namespace JaldeMex.HistorianConnector
{
    using System;
    using System.Collections.Generic;

    public interface ITagManager
    {
        IEnumerable<IConnectorTrendTag> TrendTags { get; }

        void Initialize();

        void AddOrUpdateTrendTags(IReadOnlyCollection<ITrendTag> tags);

        void UpdateTrendTagStartTime(IConnectorTrendTag tag, DateTimeOffset startTime, bool sampleRetrieved, bool force);

        void UpdateTrendTagStatus(IConnectorTrendTag tag, TagStatus status, uint targetKey);

        void ClearTrendTagTargetKeys();

        void StartOfPotentialTrendUpdates();

        void ProcessTrendUpdates();
    }
}
