/*
 * Alarm source contract: a disposable connection that exposes the source fields, cluster names and
 * connector tags, reads alarm tags and reads event samples one cluster at a time.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.HistorianConnector
{
    public interface IConnectorAlarmReader : IConnection, IDisposable
    {
		#region Properties

        IDataSourceFields CitectFields { get; }

        IReadOnlyCollection<string> CitectClusters { get; }

        IEnumerable<IConnectorAlarmTag> AlarmTags { get; }

		#endregion

		#region Methods

        IReadOnlyCollection<IAlarmTag> ReadAlarmTags();

        IReadOnlyCollection<AlarmEventSample> ReadEvents(string cluster);

		#endregion
    }
}
