using System;
using JaldeMex.Diagnostics;
using JaldeMex.HistorianConnector.Properties;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq; 

namespace JaldeMex.HistorianConnector
{
	/// <summary>
	/// Coordinates the transfer of alarms from Citect to Wonderware Historian.
	/// </summary>
	public class RuntimeAlarmTransferEngine : AlarmTransferEngineBase
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimeAlarmTransferEngine"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="writer">The writer.</param>
        /// <param name="reader">The reader.</param>
        /// <exception cref="ArgumentNullException"><paramref name="configuration"/> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="reader"/> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="writer" /> is <see langword="null" />.</exception>
        public RuntimeAlarmTransferEngine(IConnectorConfiguration configuration, IAlarmWriter writer, IConnectorAlarmReader reader)
            : base(configuration, writer, reader, LogManager.GetLogger("vjcHist.RuntimeAlarmTransfer"))
        {
        }

		/// <summary>
		/// Executes the state machine.
		/// </summary>
		protected override void ExecuteStateMachine()
		{
			// Each call runs one step for the current state; a step that fails leaves the state
			// unchanged, so the same step is retried on the next call.
			switch (State)
			{
				case TransferState.FindingSources:
                    OpenConnections();
                    break;
                case TransferState.ReadingTags:
					ReadAlarmTags();
					break;
                case TransferState.TransferringEvents:
					TransferEventData();
					break;
				case TransferState.NotStarted:
				default:
                    // NotStarted and any unknown state restart from FindingSources, which opens
                    // the connections again.
                    UpdateTransferState(TransferState.FindingSources);
					break;
			}
		}

        /// <summary>
        /// Reads the alarm tags from Citect.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Everything else wrapped up in Historial SDK")]
        private void ReadAlarmTags()
		{
            Logger.LogTrace(Resource.Log_AlarmEngine_ReadTagsIn);
			// When the reader is not open the state stays ReadingTags and this step is retried on
			// the next call.
			if (ReaderState != ConnectionState.Open)
			{
                Logger.LogTrace(Resource.Log_AlarmEngine_ReadTagsOutNotOpen);
				return;
			}

			Logger.LogInfo(Resource.Log_AlarmEngine_ReadingTags);

            try
            {
                var alarmTags = Reader.ReadAlarmTags();
                // A null tag list keeps the state at ReadingTags; an empty list still counts as
                // success and moves on to transferring events.
                if (alarmTags != null)
                {
                    Logger.LogInfo(Resource.Log_AlarmEngine_FoundTags, alarmTags.Count);
                    UpdateTransferState(TransferState.TransferringEvents);
                }
                else
                {
                    Logger.LogWarning(Resource.Log_AlarmEngine_ReadTagsReturnedNull);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, Resource.Exception_AlarmEngine_ErrorReadingTags);
            }

            Logger.LogTrace(Resource.Log_AlarmEngine_ReadTagsOut);
		}

		/// <summary>
		/// Transfers the event data.
		/// </summary>
		private void TransferEventData()
		{ 
			IReadOnlyCollection<AlarmEventSample> data;
			// Events are read and written one cluster at a time; an exception from any cluster
			// escapes this method and the remaining clusters are not reached.
			foreach (var cluster in Reader.CitectClusters)
			{
				data = Reader.ReadEvents(cluster);
				WriteEventsData(data);
			}
		}

		/// <summary>
		/// Writes the events to the Historian.
		/// </summary>
		/// <param name="records">The records.</param>
		private void WriteEventsData(IReadOnlyCollection<AlarmEventSample> records)
		{
			// Records must not be null, because Count() is called on them before the writer sees
			// them.
			Logger.LogInfo(Resource.Log_AlarmEngine_DataTransferAlarmsCount, records.Count());
            Writer.WriteStreamedEvents(records);
        }
	}
}
