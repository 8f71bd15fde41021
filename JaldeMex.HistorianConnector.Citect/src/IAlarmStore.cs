using System;
using System.Collections.Generic;
using System.Linq;
using JaldeMex.Data.CitectClient;


namespace JaldeMex.HistorianConnector.Citect
{
    /// <summary>
    /// Storage contract behind the alarm manager; clusters and alarm tags are removed by store id,
    /// while transitions and last records are addressed by source name.
    /// </summary>
    public interface IAlarmStore
    {
        /// <summary>
        /// Finds or creates a cluster based on the cluster name.
        /// </summary>
        /// <param name="cluster">The cluster name.</param>
        /// <returns>Returns the cluster details.</returns>
        IPersistedCluster FindOrCreateCluster(string cluster, DateTimeOffset lastSequenceTime, DateTimeOffset lastConfigChangeTime);

        /// <summary>
        /// Updates a cluster.
        /// </summary>
        /// <param name="cluster">The cluster details to save.</param>
        void UpdateCluster(IPersistedCluster cluster);

        /// <summary>
        /// Remove a cluster.
        /// </summary>
        /// <param name="id">The cluster id.</param>
        void RemoveCluster(long id);

        /// <summary>
        /// Retrieve all clusters used for alarm point definitions.
        /// </summary>
        /// <returns>Returns the list of clusters.</returns>
        IReadOnlyCollection<PersistedCluster> RetrieveClusters();

        /// <summary>
        /// Finds an alarm tag based on the source name.
        /// </summary>
        /// <param name="alarmTag">The alarm tag details to create.</param>
        /// <returns>Returns the alarm tag.</returns>
        IPersistedAlarmTag FindOrCreateAlarmTag(IAlarmTag alarmTag);

        /// <summary>
        /// Retrieve the id of the alarm tag using the source name.
        /// </summary>
        /// <param name="sourceName">The source name (full alarm name).</param>
        /// <returns>Returns the Id of the alarm tag found.</returns>
        long RetrieveAlarmTagId(string sourceName);

        /// <summary>
        /// Updates the alarm tag.
        /// </summary>
        /// <param name="alarmTag">The alarm tag to save.</param>
        void UpdateAlarmTag(IPersistedAlarmTag alarmTag);

        /// <summary>
        /// Removes the specified alarm tag from the store.
        /// </summary>
        /// <param name="id">The id of the alarm tag to remove.</param>
        void RemoveAlarmTag(long id);

        /// <summary>
        /// Retrieves the alarm tag requested.
        /// </summary>
        /// <param name="sourceName">The name source (full alarm name).</param>
        /// <returns>Returns the alarm tag found.</returns>
        PersistedAlarmTag RetrieveAlarmTag(string sourceName);

        /// <summary>
        /// Creates a new alarm transition record.
        /// </summary>
        /// <param name="sourceName">The source name (full alarm name).</param>
        /// <param name="transition">The alarm transition details.</param>
        void CreateAlarmTransition(string sourceName, AlarmTransition transition);

        /// <summary>
        /// Removes transition records for the alarm.
        /// </summary>
        /// <param name="sourceName">The name source (full alarm name).</param>
        void RemoveAlarmTransitions(string sourceName);

        /// <summary>
        /// Retrieves transition records for the alarm.
        /// </summary>
        /// <param name="sourceName">The name source (full alarm name).</param>
        /// <returns>Returns the transition records found.</returns>
        IReadOnlyCollection<PersistedAlarmTransition> RetrieveAlarmTransitions(string sourceName);

        /// <summary>
        /// Find or create the alarm last record details.
        /// </summary>
        /// <param name="sourceName">The name source (full alarm name).</param>
        /// <param name="lastTagSequenceTime">The last tag sequence time.</param>
        /// <param name="alarmRecord">The alarm details to create.</param>
        /// <returns>Returns the alarm last record.</returns>
        IPersistedAlarmLastRecord FindOrCreateAlarmLastRecord(string sourceName, DateTimeOffset lastTagSequenceTime, IPersistedAlarmRecord alarmRecord);

        /// <summary>
        /// Update the last record details for the alarm tag.
        /// </summary>
        /// <param name="alarmLastRecord">The alarm to save.</param>
        void UpdateAlarmLastRecord(IPersistedAlarmLastRecord alarmLastRecord);

        /// <summary>
        /// Retrieve the last record found for an alarm tag.
        /// </summary>
        /// <param name="sourceName">The name source (full alarm name).</param>
        /// <returns>Return the last record details found.</returns>
        PersistedAlarmLastRecord RetrieveAlarmLastRecord(string sourceName);

    }
}
