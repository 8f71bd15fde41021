using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
#if CODE_ANALYSIS
using JaldeMex;
#endif
using JaldeMex.Collections.Generic;
using JaldeMex.Data.CitectClient.Cicode;
using JaldeMex.Data.CitectClient.Properties;
using JaldeMex.Diagnostics;
using JaldeMex.Diagnostics.Archestra;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Provides alarm reading connections for Citect SCADA 7.00 and higher.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Base class implements IDisposable correctly")]
    public class CitectAlarmReader : CitectReaderBase, IAlarmReader
    {
        /// <summary>
        /// Minimum version of Citect SCADA where ALMQuery is fast enough for our use.
        /// </summary>
        public static readonly Version MinFastAlarmQueryVersion = new Version(6, 0);

        /// <summary>
        /// Minimum version of Citect SCADA where SOEQuery was added.
        /// </summary>
        public static readonly Version MinSequenceOfEventsVersion = new Version(7, 30);

        private static readonly Version minSequenceOfEventsVersionWithCorrectClusterFilter = new Version(7, 40, 2);

        private const int AlarmServerGracePeriodMinutes = 5;

        private const string SequenceOfEventsFilterSingleTag =
            "TAG = \"{0}\";" +
            "NOT (CLASSIFICATION = \"Configuration\");" +
            "(NOT (CLASSIFICATION = \"Action\")) OR LOGSTATE = \"ACKNOWLEDGED\" OR LOGSTATE = \"ENABLED\" OR LOGSTATE = \"DISABLED\"";

        private const string SequenceOfEventsFilterSingleTagWithTolerance =
            "TIMEDATE >= {0};TIMEDATE <= {1};TAG = \"{2}\";" +
            "NOT (CLASSIFICATION = \"Configuration\");" +
            "(NOT (CLASSIFICATION = \"Action\")) OR LOGSTATE = \"ACKNOWLEDGED\" OR LOGSTATE = \"ENABLED\" OR LOGSTATE = \"DISABLED\"";

        private const string SequenceOfEventsFilter =
            "NOT (TAG = \"\");" +
            "NOT (CLASSIFICATION = \"Configuration\");" +
            "(NOT (CLASSIFICATION = \"Action\")) OR LOGSTATE = \"ACKNOWLEDGED\" OR LOGSTATE = \"ENABLED\" OR LOGSTATE = \"DISABLED\"";

        private const string SequenceOfEventsFilterWithTolerance =
            "TIMEDATE >= {0};TIMEDATE <= {1};" +
            "NOT (TAG = \"\");" +
            "NOT (CLASSIFICATION = \"Configuration\");" +
            "(NOT (CLASSIFICATION = \"Action\")) OR LOGSTATE = \"ACKNOWLEDGED\" OR LOGSTATE = \"ENABLED\" OR LOGSTATE = \"DISABLED\"";

        private const string SequenceOfEventsClusterFilter =
            "CLUSTER = \"{0}\";" +
            "{1}";

        private const int MaxAlarmsPerAlmQuery = 6990;
        private readonly ILogger logger;
        private readonly bool isFirstSampleIncluded;

        internal CitectAlarmReader(ICitectConnectionFactory factory)
            : this(factory, VoidLogger.Instance, true)
        {
        }

        private readonly IList<string> skippedConfigurationCheckClusters = new List<string>();

        internal CitectAlarmReader(ICitectConnectionFactory factory, ILogger logger, bool isFirstSampleIncluded)
            : base(factory)
        {
            ThrowHelper.ThrowIfArgumentNull(logger, nameof(logger));
            this.logger = logger;
            this.isFirstSampleIncluded = isFirstSampleIncluded;
        }

        /// <summary>
        /// Enumerates all alarms reported by Citect SCADA.
        /// </summary>
        /// <returns>The collection of alarm tags returned by Citect SCADA.</returns>
        /// <exception cref="System.InvalidOperationException">Operation is invalid</exception>
        /// <exception cref="CitectException" />
        public IReadOnlyCollection<BasicAlarmTag> ReadAlarmTags()
        {
            return ReadAlarmTags(string.Empty, string.Empty);
        }

        /// <summary>
        /// Enumerates all alarms reported by Citect SCADA in the specified cluster.
        /// </summary>
        /// <param name="cluster">The cluster to restrict our query to. Optional.</param>
        /// <returns>The collection of alarm tags returned by Citect SCADA.</returns>
        /// <exception cref="System.InvalidOperationException">Operation is invalid</exception>
        /// <exception cref="CitectException" />
        public IReadOnlyCollection<BasicAlarmTag> ReadAlarmTags(string cluster)
        {
            return ReadAlarmTags(string.Empty, cluster);
        }

        /// <summary>
        /// Enumerates all alarms reported by Citect SCADA.
        /// </summary>
        /// <param name="filter">The alarm filter, optional.</param>
        /// <param name="cluster">The cluster name, optional.</param>
        /// <returns>The collection of alarm tags returned by Citect SCADA.</returns>
        /// <exception cref="System.InvalidOperationException">Operation is invalid</exception>
        /// <exception cref="CitectException" />
        public IReadOnlyCollection<BasicAlarmTag> ReadAlarmTags(string filter, string cluster)
        {
            return Read<BasicAlarmTag>(CitectTables.Alarm, filter, cluster ?? string.Empty);
        }

        /// <summary>
        /// Returns all historical values for the specified analog alarm.
        /// </summary>
        /// <param name="tag">The alarm tag to return historical values for.</param>
        /// <param name="cluster">The cluster to restrict our lookup to.</param>
        /// <param name="alarmType">Type of the alarm which may need to be guessed.</param>
        /// <param name="startTime">The start time for our range. Must be UTC.</param>
        /// <param name="endTime">The end time for our range. Must be UTC.</param>
        /// <returns>The collection of values returned by Citect SCADA.</returns>
        /// <exception cref="System.InvalidOperationException">Operation is invalid</exception>
        /// <exception cref="CitectException" />
        public IReadOnlyCollection<AlarmQueryRecord> ReadAlarmQuery(string tag, string cluster, CitectAlarmType alarmType, DateTimeOffset startTime, DateTimeOffset endTime)
        {
            return ReadAlarmQuery(tag, cluster, alarmType, startTime, endTime, false, null);
        }

        /// <summary>
        /// Returns the alarm information for the specified range.
        /// </summary>
        /// <param name="tag">The alarm tag to return historical values for.</param>
        /// <param name="cluster">The cluster to restrict our lookup to.</param>
        /// <param name="startTime">The start time for our range. Must be UTC.</param>
        /// <param name="endTime">The end time for our range. Must be UTC.</param>
        /// <param name="allowMultiple">
        /// If the user allows multiple events to be returned.
        /// Otherwise, returns a single event with E_MULTIPLE flag for multiple events.
        /// </param>
        /// <param name="top">If non-null, restricts the number of records returned to the specified limit.</param>
        /// <returns>The collection of values returned by Citect SCADA.</returns>
        /// <exception cref="System.InvalidOperationException">Operation is invalid</exception>
        /// <exception cref="CitectException" />
        public IReadOnlyCollection<AlarmQueryRecord> ReadAlarmQuery(
            string tag,
            string cluster,
            DateTimeOffset startTime,
            DateTimeOffset endTime,
            bool allowMultiple,
            int? top)
        {
            return ReadAlarmQuery(tag, cluster, CitectAlarmType.Unknown, startTime, endTime, allowMultiple, top);
        }

        /// <summary>
        /// Returns all historical alarm values for the specified range.
        /// </summary>
        /// <param name="tag">The alarm tag to return historical values for.</param>
        /// <param name="cluster">The cluster to restrict our lookup to.</param>
        /// <param name="alarmType">Type of the alarm which may need to be guessed.</param>
        /// <param name="startTime">The start time for our range. Must be UTC.</param>
        /// <param name="endTime">The end time for our range. Must be UTC.</param>
        /// <param name="allowMultiple">
        /// If the user allows multiple events to be returned.
        /// Otherwise, returns a single event with E_MULTIPLE flag for multiple events.
        /// </param>
        /// <param name="top">If non-null, restricts the number of records returned to the specified limit.</param>
        /// <returns>The collection of values returned by Citect SCADA.</returns>
        public IReadOnlyCollection<AlarmQueryRecord> ReadAlarmQuery(
            string tag,
            string cluster,
            CitectAlarmType alarmType,
            DateTimeOffset startTime,
            DateTimeOffset endTime,
            bool allowMultiple,
            int? top)
        {
            DateTimeOffset startTimeUtc = startTime.ToUniversalTime();
            DateTimeOffset endTimeUtc = endTime.ToUniversalTime();
            IList<AlarmQueryRecord> result = InternalReadAlarmQuery(tag, cluster, alarmType, startTimeUtc, endTimeUtc, top);
            if (!allowMultiple)
            {
                var multiples =
                    result.Where(a => a.Value.IsMultiple && a.Timestamp >= startTimeUtc && a.Timestamp <= endTimeUtc).ToList();
                if (multiples.Any())
                {
                    var queriedTimes = new List<uint>();
                    double timeInterval = (endTimeUtc - startTimeUtc).TotalSeconds / MaxAlarmsPerAlmQuery;
                    foreach (AlarmQueryRecord alarm in multiples)
                    {
                        result.Remove(alarm);
                        uint timeIndex = (uint)Math.Floor((alarm.Timestamp - startTimeUtc).TotalSeconds / timeInterval);
                        if (!queriedTimes.Contains(timeIndex))
                        {
                            queriedTimes.Add(timeIndex);

                            // Roll back a fraction to ensure inclusion.
                            DateTimeOffset multipleStartTime = startTimeUtc.AddSeconds((timeIndex * timeInterval) - 1);
                            DateTimeOffset multipleEndTime = multipleStartTime.AddSeconds(timeInterval + 1.0);
                            IReadOnlyCollection<AlarmQueryRecord> multipleResults =
                                ReadAlarmQuery(tag, cluster, alarmType, multipleStartTime, multipleEndTime, false, null);
                            result.AddRange(multipleResults);
                        }
                    }
                }
            }

            return result.Where(a => a.Timestamp >= startTimeUtc && a.Timestamp <= endTimeUtc).OrderBy(a => a.Timestamp)
                .ToReadOnlyCollection();
        }

        /// <summary>
        /// Returns all sequence of events for the specified range.
        /// </summary>
        /// <param name="tag">The alarm tag to return historical values for.</param>
        /// <param name="cluster">The cluster to restrict our lookup to.</param>
        /// <param name="startTime">The start time for our range. Must be UTC.</param>
        /// <param name="endTime">The end time for our range. Must be UTC.</param>
        /// <param name="top">If non-null, restricts the number of records returned to the specified limit.</param>
        /// <returns>The collection of sequence of events returned by Citect SCADA for the tag, ordered by receipt time.</returns>
        public IReadOnlyCollection<SequenceOfEventsRecord> ReadSequenceOfEvents(
            string tag,
            string cluster,
            DateTimeOffset startTime,
            DateTimeOffset endTime,
            int? top)
        {
            string filter = string.Format(CultureInfo.InvariantCulture, SequenceOfEventsFilterSingleTag, tag);
            return InternalReadSequenceOfEvents(startTime, endTime, cluster, filter, top);
        }

        /// <summary>
        /// Returns all sequence of events for the specified range.
        /// </summary>
        /// <param name="cluster">The cluster to restrict our lookup to.</param>
        /// <param name="startTime">The start time for our range. Must be UTC.</param>
        /// <param name="endTime">The end time for our range. Must be UTC.</param>
        /// <param name="top">Restrict the number of records returned to the specified limit.</param>
        /// <returns>The collection of sequence of events returned by Citect SCADA for the cluster, ordered by receipt time.</returns>
        public IReadOnlyCollection<SequenceOfEventsRecord> ReadSequenceOfEvents(string cluster, DateTimeOffset startTime, DateTimeOffset endTime, int top)
        {
            return InternalReadSequenceOfEvents(startTime, endTime, cluster, SequenceOfEventsFilter, top);
        }

        /// <summary>
        /// Returns all sequence of events for the specified range.
        /// </summary>
        /// <param name="tag">The alarm tag to return historical values for.</param>
        /// <param name="cluster">The cluster to restrict our lookup to.</param>
        /// <param name="startTime">The start time for our range. Must be UTC.</param>
        /// <param name="endTime">The end time for our range. Must be UTC.</param>
        /// <param name="lateAlarmToleranceDays">The number of days tolerable in Citect's past.</param>
        /// <param name="futureAlarmToleranceHours">The number of hours tolerable in Citect's future.</param>
        /// <param name="top">Restrict the number of records returned to the specified limit.</param>
        /// <returns>The collection of sequence of events returned by Citect SCADA for the tag, ordered by receipt time.</returns>
        public IReadOnlyCollection<SequenceOfEventsRecord> ReadSequenceOfEvents(
            string tag,
            string cluster,
            DateTimeOffset startTime,
            DateTimeOffset endTime,
            int lateAlarmToleranceDays,
            int futureAlarmToleranceHours,
            int top)
        {
            DateTimeOffset initialTime = startTime.ToUniversalTime().Subtract(TimeSpan.FromDays(lateAlarmToleranceDays));
            DateTimeOffset finalTime = endTime.ToUniversalTime().AddHours(futureAlarmToleranceHours);
            string filter = string.Format(CultureInfo.InvariantCulture, SequenceOfEventsFilterSingleTagWithTolerance,
                DateTimeConverter.ToSecondsSince1970(initialTime), DateTimeConverter.ToSecondsSince1970(finalTime), tag);
            return InternalReadSequenceOfEvents(startTime, endTime, cluster, filter, top);
        }

        /// <summary>
        /// Returns all sequence of events for the specified range.
        /// </summary>
        /// <param name="cluster">The cluster to restrict our lookup to.</param>
        /// <param name="startTime">The start time for our range. Must be UTC.</param>
        /// <param name="endTime">The end time for our range. Must be UTC.</param>
        /// <param name="lateAlarmToleranceDays">The number of days tolerable in Citect's past.</param>
        /// <param name="futureAlarmToleranceHours">The number of hours tolerable in Citect's future.</param>
        /// <param name="top">Restrict the number of records returned to the specified limit.</param>
        /// <returns>The collection of sequence of events returned by Citect SCADA for the cluster, ordered by receipt time.</returns>
        public IReadOnlyCollection<SequenceOfEventsRecord> ReadSequenceOfEvents(
            string cluster,
            DateTimeOffset startTime,
            DateTimeOffset endTime,
            int lateAlarmToleranceDays,
            int futureAlarmToleranceHours,
            int top)
        {
            DateTimeOffset initialTime = startTime.ToUniversalTime().Subtract(TimeSpan.FromDays(lateAlarmToleranceDays));
            DateTimeOffset finalTime = endTime.ToUniversalTime().AddHours(futureAlarmToleranceHours);
            string filter = string.Format(CultureInfo.InvariantCulture, SequenceOfEventsFilterWithTolerance, DateTimeConverter.ToSecondsSince1970(initialTime),
                DateTimeConverter.ToSecondsSince1970(finalTime));
            return InternalReadSequenceOfEvents(startTime, endTime, cluster, filter, top);
        }

        /// <summary>
        /// Returns all alarm events for the specified cluster.
        /// </summary>
        /// <param name="cluster">The cluster to restrict our lookup to.</param>
        /// <param name="observer">The alarm observer to read alam data from.</param>
        /// <returns>The collection of alarm events returned by Citect SCADA, ordered by receipt time.</returns>
        public IReadOnlyCollection<AlarmEvent> ReadAlarmEvents(string cluster, IAlarmEventObserver observer)
        {
            ThrowHelper.ThrowIfArgumentNull(cluster, nameof(cluster));
            ThrowHelper.ThrowIfArgumentNull(observer, nameof(observer));
            ThrowHelper.ThrowInvalidOperation(observer.MaxTimeRange.TotalSeconds < 1.0, Resource.Exception_PeriodLessThanOneSecond);
            ThrowHelper.ThrowInvalidOperation(observer.MaxRecordsToRead < 1, Resource.Exception_RecordCountLessThanOne);
            List<AlarmEvent> alarmEvents = new List<AlarmEvent>();
            if (Version >= MinSequenceOfEventsVersion)
            {
                IEnumerable<string> clusters = FindActiveClusters(cluster);

                foreach (string currentCluster in clusters)
                {
                    CheckAlarmConfiguration(currentCluster, observer);
                    alarmEvents.AddRange(ReadAlarmEventsUsingSequenceOfEvents(currentCluster, observer));
                }

                return alarmEvents;
            }

            if (Version >= MinFastAlarmQueryVersion)
            {
                IEnumerable<string> clusters = FindActiveClusters(cluster);

                foreach (string currentCluster in clusters)
                {
                    CheckAlarmConfiguration(currentCluster, observer);
                    alarmEvents.AddRange(ReadAlarmEventsUsingAlarmQuery(currentCluster, observer));
                }

                return alarmEvents;
            }

            throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, Resource.NotSupported_AlmQueryNotInVersion, Version));
        }

        private static string CreateAlarmQuery(CitectAlarmType alarmType, string tag, string cluster, DateTimeOffset startTime, DateTimeOffset endTime)
        {
            TimeSpan range = endTime - startTime;

            /**
             * Citect is not guaranteed to return the results in the order requested, and it ignores
             * fractional seconds, but it gives us millisecond granularity which we need to
             * guarantee that we get at least the number of records we expect.
             **/
            double timeInterval = range.TotalSeconds / MaxAlarmsPerAlmQuery;
            return string.Format(
                CultureInfo.InvariantCulture,
                "ALMQUERY,{0},{1},{2},{3},{4},{5},{6}",
                GetAlarmTypeTable(alarmType),
                cluster.ToFullTagName(tag),
                DateTimeConverter.ToSecondsSince1970(startTime.ToUniversalTime()),
                startTime.Millisecond,
                DateTimeConverter.ToSecondsSince1970(endTime.ToUniversalTime()),
                endTime.Millisecond,
                timeInterval);
        }

        private static string CreateSequenceOfEventsQuery(DateTimeOffset startTime, DateTimeOffset endTime)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "SOEQUERY,{0},{1}",
                startTime.ToUniversalTime().ToFileTime(),
                endTime.ToUniversalTime().ToFileTime());
        }

        private static string GetAlarmTypeTable(CitectAlarmType alarmType)
        {
            switch (alarmType)
            {
                case CitectAlarmType.Unknown:
                    return " ";  // Yes really - a space.
                case CitectAlarmType.Digital:
                    return CitectTables.DigitalAlarms;
                case CitectAlarmType.Analog:
                    return CitectTables.AnalogAlarms;
                case CitectAlarmType.Advanced:
                    return CitectTables.AdvancedAlarms;
                case CitectAlarmType.MultiDigital:
                    return CitectTables.MultiStateDigitalAlarms;
                case CitectAlarmType.ArgyleAnalog:
                    return CitectTables.ArgyleAnalogAlarms;
                case CitectAlarmType.TimeStamped:
                    return CitectTables.HighResolutionAlarms;
                case CitectAlarmType.TimeStampedDigital:
                    return CitectTables.TimeStampedDigitalAlarms;
                case CitectAlarmType.TimeStampedAnalog:
                    return CitectTables.TimeStampedAnalogAlarms;
                default:
                    throw new NotImplementedException();
            }
        }

        private IEnumerable<AlarmEvent> ReadAlarmEventsUsingSequenceOfEvents(string cluster, IAlarmEventObserver observer)
        {
            DateTimeOffset readEndTime = DateTimeOffset.UtcNow;
            DateTimeOffset readStartTime = observer.GetLastClusterSequenceTime(cluster).ToUniversalTime();
            TimeSpan readTimeRange = observer.MaxTimeRange;
            DateTimeOffset queryEndTime = readStartTime.Add(readTimeRange).ToUniversalTime();
            if (queryEndTime > readEndTime)
            {
                queryEndTime = readEndTime;
                readTimeRange = readEndTime - readStartTime;
            }

            IReadOnlyCollection<SequenceOfEventsRecord> events = ReadSequenceOfEvents(
                cluster,
                readStartTime,
                queryEndTime,
                observer.LateAlarmToleranceDays,
                observer.FutureAlarmToleranceHours,
                observer.MaxRecordsToRead);

            // Adaptively refine our query range until we get fewer than the number of records requested.
            while (events.Count >= observer.MaxRecordsToRead)
            {
                lock (logger)
                {
                    logger.LogTrace(
                        "Too many events ({2}) in time range {0} to {1}. Splitting range.",
                        readStartTime.ToLocalTime(),
                        queryEndTime.ToLocalTime(),
                        events.Count);
                }

                // Binary search for a range small enough that we don't hit the limit.
                readTimeRange = new TimeSpan(readTimeRange.Ticks / 2);
                queryEndTime = readStartTime.Add(readTimeRange);
                events = ReadSequenceOfEvents(
                    cluster,
                    readStartTime,
                    queryEndTime,
                    observer.LateAlarmToleranceDays,
                    observer.FutureAlarmToleranceHours,
                    observer.MaxRecordsToRead);

                // If the first half is empty, move on to the following range.
                if (!events.Any())
                {
                    readStartTime = queryEndTime;
                    readTimeRange = new TimeSpan(readTimeRange.Ticks / 2);
                    queryEndTime = readStartTime.Add(readTimeRange);
                    events = ReadSequenceOfEvents(
                        cluster,
                        readStartTime,
                        queryEndTime,
                        observer.LateAlarmToleranceDays,
                        observer.FutureAlarmToleranceHours,
                        observer.MaxRecordsToRead);
                }
            }

            lock (logger)
            {
                logger.LogTrace("Read {0} events for cluster {1} in range {2} to {3}", events.Count, cluster, readStartTime.ToLocalTime(), queryEndTime.ToLocalTime());
            }

            var eventData = FindValidEvents(events, observer.ConfiguredAlarmTags);

            if (eventData.Any())
            {
                var alarmProcessor = new AlarmRecordProcessor(observer, readStartTime, logger);

                if (isFirstSampleIncluded)
                {
                    GenerateLastSampleForEvents(observer, eventData, alarmProcessor);
                }

                // Record our records.
                foreach (var record in eventData)
                {
                    TimeSpan offset = TimeZone.GetUtcOffset(record.EventTime);
                    record.EventTime = record.EventTime.ToOffset(offset);
                    record.EventTimeDstOffsetMinutes = (int)Math.Floor((offset - TimeZone.BaseUtcOffset).TotalMinutes);
                    alarmProcessor.ProcessRecord(record, Version);
                }

                IEnumerable<AlarmEvent> generatedEvents = alarmProcessor.GeneratedEvents.ToList();

                DateTimeOffset newLogTime;
                if (generatedEvents.Any())
                {
                    newLogTime = alarmProcessor.LastReceiptTime;
                    observer.SetLastClusterSequenceTime(cluster, newLogTime);
                }

                // If the full range was queried, make sure we don't re-query that range.
                else
                {
                    if (readTimeRange >= observer.MaxTimeRange)
                    {
                        newLogTime = queryEndTime.AddMinutes(-AlarmServerGracePeriodMinutes);
                        observer.SetLastClusterSequenceTime(cluster, newLogTime);
                    }
                }

                return generatedEvents;
            }
            else
            {
                IEnumerable<AlarmEvent> generatedEvents = new List<AlarmEvent>();

                // If the full range was queried, make sure we don't re-query that range.
                if (readTimeRange >= observer.MaxTimeRange)
                {
                    var newLogTime = queryEndTime.AddMinutes(-AlarmServerGracePeriodMinutes);
                    observer.SetLastClusterSequenceTime(cluster, newLogTime);
                }

                return generatedEvents;
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "JaldeMex.Diagnostics.ILogger.LogWarning(System.String)", Justification = "Log message is not localized.")]
        private IReadOnlyCollection<SequenceOfEventsRecord> FindValidEvents(
            IEnumerable<SequenceOfEventsRecord> events,
            IEnumerable<IAlarmTagConfiguration> configuredTags)
        {
            var eventsWithTags = events
                .Select(evt => new { Event = evt, Tag = configuredTags.FirstOrDefault(tag => tag.Matches(evt.Cluster, evt.Tag)) })
                .ToList();

            var invalidEvents = eventsWithTags.Where(pair => pair.Tag == null).ToList();
            if (invalidEvents.Any())
            {
                var missingTagNames = invalidEvents.Select(pair => pair.Event.ToFullTagName()).Distinct().ToList();
                string message = string.Format(
                    CultureInfo.InvariantCulture,
                    "Unable to process {0} event(s) because their tag(s) is not configured in collector yet. Missing tags: {1}{2}",
                    invalidEvents.Count,
                    string.Join(", ", missingTagNames.Take(5)),
                    missingTagNames.Count > 5 ? string.Format(CultureInfo.InvariantCulture, ", ..., and {0} more", missingTagNames.Count - 5) : string.Empty);
                lock (logger)
                {
#pragma warning disable CA1303 // Do not pass literals as localized parameters
                    logger.LogWarning(message);
#pragma warning restore CA1303 // Do not pass literals as localized parameters
                }
            }

            return eventsWithTags.Where(pair => pair.Tag != null).Select(pair => pair.Event).ToList();
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "JaldeMex.Data.CitectClient.SequenceOfEventsRecord.set_Message(System.String)", Justification = "First sample only")]
        private void GenerateLastSampleForEvents(IAlarmEventObserver observer, IReadOnlyCollection<SequenceOfEventsRecord> events, AlarmRecordProcessor alarmProcessor)
        {
            var tagsToSample = events
                .Select(e => observer.ConfiguredAlarmTags.First(t => t.Matches(e.Cluster, e.Tag)))
                .Distinct()
                .Where(t => !observer.TryGetLastSample(t, out _))
                .ToList();

            if (tagsToSample.Any())
            {
                tagsToSample.AsParallel()
                    .WithDegreeOfParallelism(BaseConnection.MaxThreads)
                    .WithExecutionMode(ParallelExecutionMode.ForceParallelism)
                    .ForAll(t =>
                {
                    var firstEventForTag = events.Where(e => t.Matches(e.Cluster, e.Tag))
                                                 .OrderBy(e => e.EventTime)
                                                 .First();
                    var lastSampleTime = firstEventForTag.EventTime.Subtract(TimeSpan.FromSeconds(1));
                    var lastReceiptTime = firstEventForTag.ReceiptTime.Subtract(TimeSpan.FromSeconds(1));
                    SequenceOfEventsRecord lastSample = null;

                    switch (t.AlarmType)
                    {
                        case CitectAlarmType.Digital:
                        case CitectAlarmType.Advanced:
                        case CitectAlarmType.TimeStamped:
                        case CitectAlarmType.TimeStampedDigital:
                            {
                                bool isGood = false;
                                bool isDisabled = false;
                                bool isMultiple = false;
                                bool isOn = !firstEventForTag.Value.IsOn;
                                bool isAcknowledged = false;
                                var value = new AlarmQueryValue(
                                    isGood,
                                    isDisabled,
                                    isMultiple,
                                    isOn,
                                    isAcknowledged,
                                    AlarmState.Expired);
                                var lastRecord = new AlarmQueryRecord
                                {
                                    RawValue = value.RawValue,
                                    Timestamp = lastSampleTime,
                                };
                                lastSample = new SequenceOfEventsRecord(firstEventForTag.Tag, firstEventForTag.Cluster, lastRecord)
                                {
                                    ReceiptTime = lastReceiptTime,
                                    Message = "Generated",
                                };
                            }

                            break;
                        default:
                            var records = InternalReadAlarmQuery(
                                firstEventForTag.Tag,
                                firstEventForTag.Cluster,
                                t.AlarmType,
                                lastSampleTime.Subtract(TimeSpan.FromSeconds(1)),
                                lastSampleTime,
                                100);
                            if (records != null && records.Any())
                            {
                                var lastRecord = records
                                                    .OrderByDescending(r => r.Timestamp)
                                                    .FirstOrDefault(r => r.Timestamp <= lastSampleTime);

                                if (lastRecord == null)
                                {
                                    // No record before the sample time; generate an inactive sample.

                                    bool isGood = false;
                                    bool isDisabled = false;
                                    bool isMultiple = false;
                                    bool isOn = false;
                                    bool isAcknowledged = false;
                                    var value = new AlarmQueryValue(
                                        isGood,
                                        isDisabled,
                                        isMultiple,
                                        isOn,
                                        isAcknowledged,
                                        AlarmState.Expired);
                                    lastRecord = new AlarmQueryRecord
                                    {
                                        RawValue = value.RawValue,
                                        Timestamp = lastSampleTime,
                                    };
                                    lastSample = new SequenceOfEventsRecord(firstEventForTag.Tag, firstEventForTag.Cluster, lastRecord)
                                    {
                                        ReceiptTime = lastReceiptTime,
                                        Message = "Generated",
                                    };
                                }
                                else
                                {
                                    // Use the latest alarm query record before the first event as the initial state.
                                    lastSample = new SequenceOfEventsRecord(firstEventForTag.Tag, firstEventForTag.Cluster, lastRecord)
                                    {
                                        ReceiptTime = lastReceiptTime,
                                        Message = "Generated by ALMQuery",
                                    };
                                }
                            }
                            else
                            {
                                lock (logger)
                                {
                                    logger.LogWarning("Failed to retrieve initial state for {0}. First sample will be lost.", t.ToFullTagName());
                                }
                            }

                            break;
                    }

                    if (lastSample != null)
                    {
                        lock (alarmProcessor)
                        {
                            alarmProcessor.GenerateDummySample(lastSample, Version);
                        }
                    }
                });
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1309:UseOrdinalStringComparison", MessageId = "System.String.Equals(System.String,System.String,System.StringComparison)", Justification = "Assume Cluster Names may include non English characters.")]
        private IEnumerable<AlarmEvent> ReadAlarmEventsUsingAlarmQuery(string cluster, IAlarmEventObserver observer)
        {
            List<IAlarmTagConfiguration> tagsOnThisCluster = observer.ConfiguredAlarmTags.Where(tag => string.Equals(tag.Cluster, cluster, StringComparison.InvariantCultureIgnoreCase)).ToList();

            return tagsOnThisCluster
                .AsParallel()
                .WithDegreeOfParallelism(BaseConnection.MaxThreads)
                .WithExecutionMode(ParallelExecutionMode.ForceParallelism)
                .SelectMany(tag => ReadAlarmEventsUsingAlarmQuery(tag, observer));
        }

        private IEnumerable<AlarmEvent> ReadAlarmEventsUsingAlarmQuery(IAlarmTagConfiguration alarmTag, IAlarmEventObserver observer)
        {
            var readEndTime = DateTimeOffset.UtcNow;
            var readStartTime = observer.GetLastTagSequenceTime(alarmTag).ToUniversalTime();

            var queryEndTime = readStartTime.Add(observer.LegacySystemMaxTimeRange).ToUniversalTime();
            if (queryEndTime > readEndTime)
            {
                queryEndTime = readEndTime;
            }

            var newRecords = ReadAlarmQuery(
                alarmTag.Tag,
                alarmTag.Cluster,
                alarmTag.AlarmType,
                readStartTime,
                queryEndTime);

            if (newRecords.Any())
            {
                var alarmProcessor = new AlarmRecordProcessor(observer, readStartTime, logger);

                if (isFirstSampleIncluded)
                {
                    GenerateLastSampleForEvents(observer, newRecords.Select(e => new SequenceOfEventsRecord(alarmTag.Tag, alarmTag.Cluster, e)).ToReadOnlyCollection(), alarmProcessor);
                }

                // Record our records.
                foreach (var record in newRecords)
                {
                    TimeSpan offset = TimeZone.GetUtcOffset(record.Timestamp);
                    var timestamp = record.Timestamp.ToOffset(offset);
                    var dstOffsetMinutes = (int)Math.Floor((offset - TimeZone.BaseUtcOffset).TotalMinutes);
                    var soeRecord = new SequenceOfEventsRecord(alarmTag.Tag, alarmTag.Cluster, record)
                    {
                        ReceiptTime = timestamp,
                        EventTime = timestamp,
                        EventTimeDstOffsetMinutes = dstOffsetMinutes,
                        Message = record.Comment,
                    };
                    alarmProcessor.ProcessRecord(soeRecord, Version);
                }

                IEnumerable<AlarmEvent> generatedEvents = alarmProcessor.GeneratedEvents;

                DateTimeOffset newLogTime;
                if (generatedEvents.Any())
                {
                    newLogTime = alarmProcessor.LastReceiptTime;
                    observer.SetLastTagSequenceTime(alarmTag, newLogTime);
                }
                else
                {
                    // If the full range was queried, make sure we don't re-query that range.
                    if (queryEndTime - readStartTime >= observer.LegacySystemMaxTimeRange)
                    {
                        newLogTime = queryEndTime.AddMinutes(-AlarmServerGracePeriodMinutes);
                        observer.SetLastTagSequenceTime(alarmTag, newLogTime);
                    }
                }

                return generatedEvents;
            }
            else
            {
                IEnumerable<AlarmEvent> generatedEvents = Enumerable.Empty<AlarmEvent>();

                // If the full range was queried, make sure we don't re-query that range.
                if (queryEndTime - readStartTime >= observer.LegacySystemMaxTimeRange)
                {
                    var newLogTime = queryEndTime.AddMinutes(-AlarmServerGracePeriodMinutes);
                    observer.SetLastTagSequenceTime(alarmTag, newLogTime);
                }

                return generatedEvents;
            }
        }

        private IReadOnlyCollection<SequenceOfEventsRecord> InternalReadSequenceOfEvents(DateTimeOffset startTime, DateTimeOffset endTime, string cluster, string filter, int? top)
        {
            if (Version < MinSequenceOfEventsVersion)
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, Resource.NotSupported_SOEQueryNotInVersion, Version));
            }

            var query = CreateSequenceOfEventsQuery(startTime, endTime);

            var filterToApply = filter;

            if (Version < minSequenceOfEventsVersionWithCorrectClusterFilter && !string.IsNullOrWhiteSpace(cluster))
            {
                filterToApply = string.Format(CultureInfo.InvariantCulture, SequenceOfEventsClusterFilter, cluster, filter);
            }

            return Read<SequenceOfEventsRecord>(query, filterToApply, cluster, top).OrderBy(a => a.ReceiptTime).ToReadOnlyCollection();
        }

        private IList<AlarmQueryRecord> InternalReadAlarmQuery(string tag, string cluster, CitectAlarmType alarmType, DateTimeOffset startTime, DateTimeOffset endTime, int? top)
        {
            string query = CreateAlarmQuery(alarmType, tag, cluster, startTime, endTime);

            return Read<AlarmQueryRecord>(query, "*", string.Empty, top).ToList();
        }

        private void CheckAlarmConfiguration(string cluster, IAlarmEventObserver observer)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(cluster, nameof(cluster));
            ThrowHelper.ThrowIfArgumentNull(observer, nameof(observer));

            string alarmServerName = GetServerName(cluster, CitectServerType.Alarm);
            if (BaseConnection.TryExecuteCicode(
                ServerFunctions.ServerGetProperty(alarmServerName, "RDBMemTime", cluster),
                out DateTimeOffset tagsLastConfiguredAt,
                result => DateTimeConverter.DateTimeFromSecondsAndMillis(result, "0", BaseConnection.Culture)))
            {
                if (tagsLastConfiguredAt > observer.GetLastTagConfigurationChangeTime(cluster))
                {
                    lock (logger)
                    {
                        logger.LogInfo("Refreshing alarm configuration for cluster {0}", cluster);
                    }

                    observer.TriggerTagConfigurationRead(this, cluster);
                    observer.UpdateLastConfigurationChangeTime(cluster, tagsLastConfiguredAt);
                }
            }
            else
            {
                if (skippedConfigurationCheckClusters.Contains(cluster, StringComparer.OrdinalIgnoreCase))
                {
                    lock (logger)
                    {
                        logger.LogWarning("Skipping configuration check for cluster '{0}' in server '{1}' because last configuration time is invalid", cluster, alarmServerName);
                    }
                }
                else
                {
                    // Perform configuration read once for each cluster to repair bad in-hand configuration
                    DateTimeOffset lastConfigurationChangeTime = observer.GetLastTagConfigurationChangeTime(cluster);
                    observer.TriggerTagConfigurationRead(this, cluster);
                    observer.UpdateLastConfigurationChangeTime(cluster, lastConfigurationChangeTime);
                    skippedConfigurationCheckClusters.Add(cluster);
                    lock (logger)
                    {
                        logger.LogInfo("One-off configuration check for cluster '{0}' in server '{1}' because unable to get last configuration time for the first time", cluster, alarmServerName);
                    }
                }
            }
        }
    }
}
