/*
 * Declares the alarm management contract: initializing, listing and adding or updating alarm tags,
 * recording clusters and last records, and adding, removing or retrieving transitions. Per-alarm
 * operations are keyed by a source name string, while cluster operations take a cluster name and
 * two timestamps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using JaldeMex.HistorianConnector;
using JaldeMex.Data.CitectClient;


namespace JaldeMex.HistorianConnector.Citect
{
    public interface IAlarmManager
    {

         void Initialize();

         /// <summary>
         /// Suppresses analysis rule CA1024 so that GetAlarmTags stays a method rather than being
         /// turned into a property.
         /// </summary>
         [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Method is required here.")]
         IEnumerable<IConnectorAlarmTag> GetAlarmTags();

         void AddOrUpdateAlarmTags(IReadOnlyCollection<IAlarmTag> alarmTags);

         void StartOfPotentialAlarmUpdates();

         void ProcessAlarmUpdates();

         PersistedAlarmTag RetrieveAlarmTagDetails(string sourceName);

         void AddOrUpdateCluster(string cluster, DateTimeOffset lastSequenceTime, DateTimeOffset lastConfigChangeTime);

         IReadOnlyCollection<PersistedCluster> RetrieveClusterDataStructure();

         void AddAlarmTransition(string sourceName, IEnumerable<AlarmTransition> transitions);

         void RemoveAlarmTransitions(string sourceName);

         IReadOnlyCollection<PersistedAlarmTransition> RetrieveAlarmTransitions(string sourceName);

         void AddOrUpdateAlarmRecord(string sourceName, DateTimeOffset lastTagSequenceTime, IPersistedAlarmRecord alarmRecord);

         PersistedAlarmLastRecord RetrieveAlarmTagLastSampleRecord(string sourceName);

    }
}
