/*
 * Declares an alarm reader that adds alarm-tag, alarm-history and sequence-of-events queries to
 * the cluster lookups and generic table reads it inherits. Each query returns a read-only
 * collection. ReadAlarmEvents takes an observer whose interface carries per-cluster sequence and
 * configuration-change times, per-tag last samples, and the time and record limits.
 */
namespace JaldeMex.Data.CitectClient
{
    using System;
    using System.Collections.Generic;

    public interface IAlarmReader : IClusterReader, IBaseCitectConnection, IDisposable
    {
        /// <summary>
        /// Exposes the underlying connection for calls this interface does not declare, such as
        /// ExecuteCicode or single tag reads.
        /// </summary>
        ICitectConnection BaseConnection { get; }

        IReadOnlyCollection<BasicAlarmTag> ReadAlarmTags();
        IReadOnlyCollection<BasicAlarmTag> ReadAlarmTags(string cluster);
        IReadOnlyCollection<BasicAlarmTag> ReadAlarmTags(string filter, string cluster);

        IReadOnlyCollection<AlarmQueryRecord> ReadAlarmQuery(
            string tag,
            string cluster,
            CitectAlarmType alarmType,
            DateTimeOffset startTime,
            DateTimeOffset endTime);

        /// <summary>
        /// This overload has no alarm type, and top is nullable, so callers can omit a record
        /// limit.
        /// </summary>
        IReadOnlyCollection<AlarmQueryRecord> ReadAlarmQuery(
            string tag,
            string cluster,
            DateTimeOffset startTime,
            DateTimeOffset endTime,
            bool allowMultiple,
            int? top);

        IReadOnlyCollection<AlarmQueryRecord> ReadAlarmQuery(
            string tag,
            string cluster,
            CitectAlarmType alarmType,
            DateTimeOffset startTime,
            DateTimeOffset endTime,
            bool allowMultiple,
            int? top);

        IReadOnlyCollection<SequenceOfEventsRecord> ReadSequenceOfEvents(
            string tag,
            string cluster,
            DateTimeOffset startTime,
            DateTimeOffset endTime,
            int? top);

        /// <summary>
        /// Cluster-wide overload with no tag; unlike the tag overload, top here is a plain int and
        /// cannot be null.
        /// </summary>
        IReadOnlyCollection<SequenceOfEventsRecord> ReadSequenceOfEvents(
            string cluster,
            DateTimeOffset startTime,
            DateTimeOffset endTime,
            int top);

        /// <summary>
        /// Late tolerance is in days and future tolerance in hours, the same units as the
        /// observer's LateAlarmToleranceDays and FutureAlarmToleranceHours.
        /// </summary>
        IReadOnlyCollection<SequenceOfEventsRecord> ReadSequenceOfEvents(
            string tag,
            string cluster,
            DateTimeOffset startTime,
            DateTimeOffset endTime,
            int lateAlarmToleranceDays,
            int futureAlarmToleranceHours,
            int top);

        IReadOnlyCollection<SequenceOfEventsRecord> ReadSequenceOfEvents(
            string cluster,
            DateTimeOffset startTime,
            DateTimeOffset endTime,
            int lateAlarmToleranceDays,
            int futureAlarmToleranceHours,
            int top);

        /// <summary>
        /// The observer passed here supplies its per-cluster and per-tag state through its
        /// interface.
        /// </summary>
        IReadOnlyCollection<AlarmEvent> ReadAlarmEvents(string cluster, IAlarmEventObserver observer);
    }
}
