using System;

namespace JaldeMex.HistorianConnector
{
	/// <summary>
	/// Represents the configuration for the transfer services.
	/// </summary>
	public class ConnectorConfiguration : IConnectorConfiguration
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectorConfiguration"/> class.
		/// </summary>
		/// <param name="updateInterval">The update interval.</param>
		/// <param name="updateEventInterval">The event update interval.</param>
		/// <param name="maxBackfillDuration">The maximum duration to backfill.</param>
		public ConnectorConfiguration(TimeSpan updateInterval, TimeSpan updateEventInterval, TimeSpan maxBackfillDuration)
		{ 
			// The values are stored as given, without range checks, so zero or negative intervals
			// reach the callers unchanged.
			UpdateInterval = updateInterval;
			UpdateEventInterval = updateEventInterval;
			MaxBackfillDuration = maxBackfillDuration;
        }

		/// <summary>
		/// The interval at which the update loop should execute.
		/// </summary>
		public TimeSpan UpdateInterval { get; private set; }

        /// <summary>
        /// The interval at which events are read and written.
        /// </summary>
        public TimeSpan UpdateEventInterval { get; private set; }

        /// <summary>
        /// The maximum length of time that should be backfilled.
        /// </summary>
		public TimeSpan MaxBackfillDuration { get; private set; }
	}
}
