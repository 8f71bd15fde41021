/*
 * Reads a cluster's alarm tags through the supplied reader, passing a filter picked by a
 * write-only flag: by default only historize-flagged tags, or every tag once the flag is set
 * false. The constructor hands its backfill range and record limit to the base observer.
 */
using System;
using System.Collections.Generic;
using JaldeMex;
using JaldeMex.Data.CitectClient;

namespace JaldeMex.HistorianConnector.Citect
{
    internal class CitectAlarmEventObserver : InMemoryAlarmEventObserver
    {
        const string CitectFilterAll = "*";
        const string CitectFilterHistorizeOnly = "HISTORIAN=1";

        // Default to true for existing behaviour.
        private bool isHistorize = true;

        public CitectAlarmEventObserver(TimeSpan maxBackfillRange, int maxRecordsToRead)
        {
            MaxBackfillRange = maxBackfillRange;
            MaxRecordsToRead = maxRecordsToRead;
        }

        public bool IsHistorize { set { isHistorize = value; } }

        protected override IReadOnlyCollection<BasicAlarmTag> ReadAlarmTags(IAlarmReader alarmReader, string cluster)
        {
            ThrowHelper.ThrowIfArgumentNull(alarmReader, nameof(alarmReader));
            // If IsHistorize is never set, the historize-only filter is used.
            var filter = isHistorize ? CitectFilterHistorizeOnly : CitectFilterAll;
            return alarmReader.ReadAlarmTags(filter, cluster);
        }
    }
}
