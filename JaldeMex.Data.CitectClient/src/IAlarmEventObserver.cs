namespace JaldeMex.Data.CitectClient
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Keeps per-cluster and per-tag state between alarm reads so each read can resume from where
    /// the previous one stopped and skip records already reported.
    /// </summary>
    public interface IAlarmEventObserver
    {
        /// <summary>Indicates that the state of an alarm has changed.</summary>
        event EventHandler<AlarmStateChangedEventArgs> AlarmStateChanged;

        /// <summary>Gets the maximum service time range.</summary>
        TimeSpan MaxTimeRange { get; }

        /// <summary>Gets the maximum time range between service requests for systems using legacy alarm methods.</summary>
        TimeSpan LegacySystemMaxTimeRange { get; }

        /// <summary>Gets the maximum number of records to return per service invocation.</summary>
        int MaxRecordsToRead { get; }

        /// <summary>Gets the late alarm tolerance, measured in days.</summary>
        int LateAlarmToleranceDays { get; }

        /// <summary>Gets the future alarm tolerance, measured in hours.</summary>
        int FutureAlarmToleranceHours { get; }

        /// <summary>Gets the last cluster sequence times.</summary>
        IDictionary<string, DateTimeOffset> LastClusterSequenceTimes { get; }

        /// <summary>Gets the last cluster configuration change times.</summary>
        IDictionary<string, DateTimeOffset> LastClusterConfigurationChangeTimes { get; }

        /// <summary>Gets the configured alarm tags.</summary>
        IEnumerable<IAlarmTagConfiguration> ConfiguredAlarmTags { get; }

        /// <summary>Triggers a tag configuration read.</summary>
        /// <param name="alarmReader">The alarm reader.</param>
        /// <param name="cluster">The cluster.</param>
        void TriggerTagConfigurationRead(IAlarmReader alarmReader, string cluster);

        /// <summary>Gets the last tag configuration change time for the specified cluster.</summary>
        /// <param name="cluster">The cluster.</param>
        /// <returns>last tag configuration change time for the specified cluster.</returns>
        DateTimeOffset GetLastTagConfigurationChangeTime(string cluster);

        /// <summary>Updates the last configuration change time for the cluster.</summary>
        /// <remarks>If the specified time is less than the current time, the tag configuration is updated.</remarks>
        /// <param name="cluster">The cluster.</param>
        /// <param name="lastChangeTime">The last change time.</param>
        void UpdateLastConfigurationChangeTime(string cluster, DateTimeOffset lastChangeTime);

        /// <summary>Retrieves the specified alarm configuration.</summary>
        /// <param name="tag">The alarm tag to retrieve.</param>
        /// <returns>The alarm configuration record or null if it does not exist.</returns>
        IAlarmTagConfiguration GetAlarmTagConfiguration(ITagBase tag);

        /// <summary>Sets the specified alarm configuration.</summary>
        /// <param name="tagConfiguration">The tag configuration.</param>
        void SetAlarmTagConfiguration(IAlarmTagConfiguration tagConfiguration);

        /// <summary>Tries to get the last sample for the tag.</summary>
        /// <param name="tag">The tag.</param>
        /// <param name="lastSample">The last sample (if it exists).</param>
        /// <returns>True if the last sample exists in the store; otherwise, false.</returns>
        bool TryGetLastSample(ITagBase tag, out IPersistedAlarmRecord lastSample);

        /// <summary>Updates the last sample for the tag.</summary>
        /// <param name="tag">The tag.</param>
        /// <param name="lastSample">The last sample.</param>
        void UpdateLastSample(ITagBase tag, IPersistedAlarmRecord lastSample);

        /// <summary>Attempts to retrieve the last raise transitions for the specified tag.</summary>
        /// <param name="tag">The tag.</param>
        /// <param name="raiseTransitions">The last raise transitions.</param>
        /// <returns>True if the last raise transitions exist; otherwise, false.</returns>
        bool TryGetLastRaiseTransitions(ITagBase tag, out IEnumerable<AlarmTransition> raiseTransitions);

        /// <summary>Attempts to retrieve the last raise transition for the specified tag and condition.</summary>
        /// <param name="tag">The tag.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="raiseTransition">The last raise transition.</param>
        /// <returns>True if the last raise transition exists; otherwise, false.</returns>
        bool TryGetLastRaiseTransition(ITagBase tag, CitectCondition condition, out AlarmTransition raiseTransition);

        /// <summary>Updates the last raise transition state.</summary>
        /// <param name="tag">The tag.</param>
        /// <param name="condition">The condition.</param>
        /// <param name="raiseTransition">The alarm transition.</param>
        void UpdateLastRaiseTransition(ITagBase tag, CitectCondition condition, AlarmTransition raiseTransition);

        /// <summary>Clears the last raise transition state for the tag and condition.</summary>
        /// <param name="tag">The tag.</param>
        /// <param name="condition">The condition.</param>
        void ClearLastRaiseTransition(ITagBase tag, CitectCondition condition);

        /// <summary>Sets the last cluster sequence time.</summary>
        /// <param name="cluster">The cluster.</param>
        /// <param name="time">The time.</param>
        void SetLastClusterSequenceTime(string cluster, DateTimeOffset time);

        /// <summary>Gets the last cluster sequence time.</summary>
        /// <param name="cluster">The cluster.</param>
        /// <returns>last cluster sequence time.</returns>
        DateTimeOffset GetLastClusterSequenceTime(string cluster);

        /// <summary>Sets the last tag sequence time.</summary>
        /// <param name="tag">The tag.</param>
        /// <param name="time">The time.</param>
        void SetLastTagSequenceTime(ITagBase tag, DateTimeOffset time);

        /// <summary>Gets the last tag sequence time.</summary>
        /// <param name="tag">The tag.</param>
        /// <returns>The last tag sequence time.</returns>
        DateTimeOffset GetLastTagSequenceTime(ITagBase tag);

        /// <summary>Generates the alarm identifier.</summary>
        /// <returns>A new alarm identifier.</returns>
        string GenerateAlarmId();
    }
}
