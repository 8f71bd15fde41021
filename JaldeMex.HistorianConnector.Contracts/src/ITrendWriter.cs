/*
 * Trend target contract: a disposable connection that adds or updates tags, reports a tag's status
 * with its key, and writes samples in bulk or streamed; a streamed write returns a ulong and hands
 * back a TrendSample through an out parameter.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.HistorianConnector
{
    public interface ITrendWriter : IConnection, IDisposable
    {
		#region Properties

        TimeSpan WriteBlockTimeSpan { get; }

        System.Data.ConnectionState ServerStorageState { get; }

        System.Data.ConnectionState? StoreForwardState { get; }

		#endregion

		#region Methods

        bool WriteBulkSamples(IConnectorTrendTag tag, IEnumerable<TrendSample> samples);

        ulong WriteStreamedSamples(IConnectorTrendTag tag, IEnumerable<TrendSample> samples, out TrendSample lastSample);

        /// <summary>
        /// Several TagStatus names share a value, so a result of TagAlreadyExists is also equal to
        /// Updated and to Reconfiguration.
        /// </summary>
        TagStatus AddOrUpdateTag(ITrendTag tag, bool reconfigure, out uint tagKey);

        TagStatus GetTagStatus(ITrendTag tag, out uint tagKey);

        DateTimeOffset CalculateWindowBlockStartTime(DateTimeOffset time);

		#endregion
    }
}
