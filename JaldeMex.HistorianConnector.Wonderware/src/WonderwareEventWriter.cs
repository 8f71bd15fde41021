/*
 * Writes alarm and event samples to the historian as streamed events over the connection held by
 * the base writer. Each sample becomes a new historian event with a fresh identifier, and its
 * properties are attached one by one. Nothing is written unless the connection is open, and
 * failures are logged rather than thrown or returned.
 */
using ArchestrA;
using JaldeMex.HistorianConnector.Wonderware.Properties;
using JaldeMex.Diagnostics;
using System;
using System.Collections.Generic;
using System.Data;

namespace JaldeMex.HistorianConnector.Wonderware
{
    public class WonderwareEventWriter : WonderwareWriterBase, IAlarmWriter
    {
        private const int NumRetriesOnConnectionError = 3;
        private static readonly ILogger logger = LogManager.GetLogger("vjcHist.WonderwareAlarmWriter");

        public WonderwareEventWriter(string connectionString) : base(connectionString)
        {
        }

        public void WriteStreamedEvents(IReadOnlyCollection<AlarmEventSample> eventSamples)
        {
            ThrowHelper.ThrowIfArgumentNull(eventSamples, nameof(eventSamples));

            // A closed connection drops the whole batch with only a trace entry, and the caller
            // gets no indication.
            if (State != ConnectionState.Open)
            {
                logger.LogTrace(Resource.Log_WriteStreamedAlarmSamplesOut);
                return;
            }

            foreach (var eventSample in eventSamples)
            {
                var he = new HistorianEvent();
                he.EventTime = eventSample.EventTime.DateTime;
                he.ID = Guid.NewGuid();
                he.Type = eventSample.EventType;

                foreach (var property in eventSample.Properties)
                {
                    HistorianAccessError er;
                    // A property the event rejects is logged and left out, and the event is still
                    // sent with its remaining properties.
                    if (!he.AddProperty(
                        property.EventPropertyName,
                        property.EventPropertyValue,
                        property.EventPropertyType,
                        out er))
                    {
                        logger.LogTrace(Resource.Log_AddAlarmProperty, property.EventPropertyName, er.ErrorDescription);
                    }
                }

                HistorianAccessError error;
                // A failed event is logged and the loop moves on, so one bad event doesn't stop
                // the rest.
                if (!Historian.AddStreamedValue(he, out error))
                {
                    logger.LogError(Resource.Log_FailedToWriteStreamedEvents, error.ErrorDescription);
                }
            }

            logger.LogTrace(Resource.Log_WriteStreamedAlarmSamplesOutSuccess);
        }

        public bool Open()
        {
            logger.LogTrace(Resource.Log_OpenIn);
            // Passes true to the base Open where the trend writer passes false; the base class
            // decides what the flag changes.
            return Open(true);
        }
    }
}
