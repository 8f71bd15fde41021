/*
 * Trend source contract: a disposable connection that lists trend tags, picks a start time for a
 * tag and reads its data over a time range.
 */
using System.Collections.Generic;

using System;

namespace JaldeMex.HistorianConnector
{
    public interface ITrendReader : IConnection, IDisposable
    {
		#region Methods

        IReadOnlyCollection<ITrendTag> ReadTags();

        DateTimeOffset DetermineStartTime(ITrendTag tag);

        TrendReadResult ReadData(ITrendTag tag, DateTimeOffset startTime, DateTimeOffset endTime);

		#endregion
    }
}
