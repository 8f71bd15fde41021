/*
 * Alarm target contract: a disposable connection that streams collections of alarm event samples
 * and reports its server storage state.
 */
using System;
using System.Collections.Generic;

namespace JaldeMex.HistorianConnector
{
    public interface IAlarmWriter : IConnection, IDisposable
    {
		#region Properties

        System.Data.ConnectionState ServerStorageState { get; }

        /// <summary>
        /// Unlike ServerStorageState this is nullable, so it can report no state at all.
        /// </summary>
        System.Data.ConnectionState? StoreForwardState { get; }

		#endregion

		#region Methods

        void WriteStreamedEvents(IReadOnlyCollection<AlarmEventSample> eventSamples);

		#endregion
    }
}
