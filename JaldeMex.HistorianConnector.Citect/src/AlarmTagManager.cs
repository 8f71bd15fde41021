using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using JaldeMex;
using JaldeMex.Data.CitectClient;
using JaldeMex.Diagnostics;
using JaldeMex.HistorianConnector.Citect.Properties;

namespace JaldeMex.HistorianConnector.Citect
{
    /// <summary>
    /// Provides alarm management functions
    /// </summary>
#pragma warning disable 612
    public sealed class AlarmTagManager : IAlarmManager
#pragma warning restore 612
    {
        static readonly ILogger logger = LogManager.GetLogger("vjcHist.AlarmManager");

        /// <summary>
        /// Keyed by SourceName; looked up and written under a lock by the parallel workers of
        /// AddOrUpdateAlarmTags, but reads and removals elsewhere take no lock.
        /// </summary>
        readonly IDictionary<string, CollectorAlarmTag> alarmTags = new Dictionary<string, CollectorAlarmTag>();
        /// <summary>
        /// Keyed by cluster name and filled on first sight, so each cluster is looked up in the
        /// store once per manager instance.
        /// </summary>
        readonly IDictionary<string, IPersistedCluster> clusters = new Dictionary<string, IPersistedCluster>();
        /// <summary>
        /// Keyed by source name; holds the last value saved per alarm so later calls can skip
        /// unchanged database writes.
        /// </summary>
        readonly IDictionary<string, IPersistedAlarmLastRecord> alarmLastRecords =
            new Dictionary<string, IPersistedAlarmLastRecord>();
        readonly IAlarmStore tagStore;

        /// <summary>
        /// Create an instance using the default tag store implementation
        /// </summary>
        public AlarmTagManager() : this(new InMemoryEventStore())
        {
        }

        /// <summary>
        /// Create an instance using the supplied tag store implementation
        /// </summary>
        /// <param name="tagStore">tag store; must not be null</param>
        public AlarmTagManager(IAlarmStore tagStore)
        {
            ThrowHelper.ThrowIfArgumentNull(tagStore, nameof(tagStore));

            this.tagStore = tagStore;
        }

        /// <summary>
        /// This method is supplied for future expansion and is not currently needed.
        /// </summary>
        public void Initialize()
        {
            logger.LogTrace(Resource.Log_AlarmManager_InitializeIn);
            logger.LogTrace(Resource.Log_AlarmManager_InitializeOut);
        }

        public IEnumerable<IConnectorAlarmTag> GetAlarmTags()
        {
            // Returns the live dictionary view, so enumerating it while tags are added or removed
            // can throw.
            return this.alarmTags.Values;
        }

        /// <summary>
        /// Update the collection of alarms to the state that reflects the tags in <paramref name="alarmTags"/>.
        /// </summary>
        /// <param name="alarmTags">alarm tags</param>
        /// <seealso cref="IAlarmManager.AddOrUpdateAlarmTags"/>
        public void AddOrUpdateAlarmTags(IReadOnlyCollection<IAlarmTag> alarmTags)
        {
            ThrowHelper.ThrowIfArgumentNull(alarmTags, nameof(alarmTags));

            logger.LogTrace(Resource.Log_AlarmManager_AddOrUpdateAlarmTagsIn, alarmTags.Count);

            // Mark all currently cached tags as ready for deletion
            foreach (var alarmTag in this.alarmTags.Values) alarmTag.ReadyForDeletion = true;

            // Add/update all the alarm tags specified in the collection parameter
            Parallel.ForEach(
                alarmTags.Where(t => t != null && !string.IsNullOrWhiteSpace(t.SourceName)),
                alarmTag =>
                    {
                        // A failing tag is logged with its source name and rethrown, so
                        // Parallel.ForEach ends with an AggregateException and the removal marking
                        // below never runs.
                        try
                        {
                            AddOrUpdateAlarmTag(alarmTag);
                        }
                        catch (Exception e)
                        {
                            logger.LogException(e, Resource.Exception_AlarmManager_AddingAlarmTag, alarmTag.SourceName, alarmTag.AlarmType);
                            throw;
                        }
                        return;
                    }
                );

            // The tag is marked as for deletion if it wasn't in the list above
            foreach (var alarmTag in this.alarmTags.Values.Where(t => t.ReadyForDeletion)) alarmTag.TargetStatus = TagStatus.Removed;

            logger.LogTrace(Resource.Log_AlarmManager_AddOrUpdateAlarmTagsOut);
        }

        /// <summary>
        /// Set the "digest" state for all tags in the index
        /// </summary>
        public void StartOfPotentialAlarmUpdates()
        {
            // Initiate an update for all alarms in the index
            foreach (var tag in alarmTags.Values)
            {
                // Only clears the flush flag; deletion marks and target status are left untouched.
                tag.FlushRequired = false;
            }
        }

        /// <summary>
        /// implement tidy up of any deleted tags
        /// </summary>
        public void ProcessAlarmUpdates()
        {
            // Tags marked Removed by the last AddOrUpdateAlarmTags call are dropped from the cache
            // and the store only here.
            TidyUpDeletedTags();
        }

        public PersistedAlarmTag RetrieveAlarmTagDetails(string sourceName)
        {
            // Leave record locking to the repo
            return this.tagStore.RetrieveAlarmTag(sourceName);
        }

        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity",
            Justification = "Needs refactoring")]
        public void AddOrUpdateCluster(string cluster, DateTimeOffset lastSequenceTime, DateTimeOffset lastConfigChangeTime)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(cluster, nameof(cluster));

            logger.LogTrace(Resource.Log_AlarmManager_AddOrUpdateClusterIn);

            IPersistedCluster persistedCluster;

            // Create an entry in the dictionary if it doesn't exist
            if (!clusters.TryGetValue(cluster, out persistedCluster))
            {
                // The store receives the incoming times, and ClusterFieldsChanged still runs after
                // it, so a cluster found with older times gets updated straight away.
                persistedCluster = this.tagStore.FindOrCreateCluster(cluster, lastSequenceTime, lastConfigChangeTime);

                clusters.Add(cluster, persistedCluster);
            }

            // ClusterFieldsChanged also copies the new times onto the cached object, so the update
            // writes the latest values.
            if (ClusterFieldsChanged(lastSequenceTime, lastConfigChangeTime, persistedCluster))
            {
                this.tagStore.UpdateCluster(persistedCluster);
            }

            logger.LogTrace(Resource.Log_AlarmManager_AddOrUpdateClusterOut);

            return;
        }

        public IReadOnlyCollection<PersistedCluster> RetrieveClusterDataStructure()
        {
            return this.tagStore.RetrieveClusters();
        }

        public void AddAlarmTransition(
            string sourceName,
            IEnumerable<AlarmTransition> transitions)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(sourceName, nameof(sourceName));
            ThrowHelper.ThrowIfArgumentNull(transitions, nameof(transitions));

            logger.LogTrace(Resource.Log_AlarmManager_AddAlarmTransitionIn);

            foreach (var transition in transitions)
            {
                this.tagStore.CreateAlarmTransition(sourceName, transition);
            }

            logger.LogTrace(Resource.Log_AlarmManager_AddAlarmTransitionOut);

            return;
        }

        public void RemoveAlarmTransitions(string sourceName)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(sourceName, nameof(sourceName));

            logger.LogTrace(Resource.Log_AlarmManager_RemoveAlarmTransitionsIn, sourceName);

            this.tagStore.RemoveAlarmTransitions(sourceName);

            logger.LogTrace(Resource.Log_AlarmManager_RemoveAlarmTransitionsOut, sourceName);

            return;
        }

        public IReadOnlyCollection<PersistedAlarmTransition> RetrieveAlarmTransitions(string sourceName)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(sourceName, nameof(sourceName));

            return this.tagStore.RetrieveAlarmTransitions(sourceName);
        }

        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity",
            Justification = "Needs DI refactoring")]
        public void AddOrUpdateAlarmRecord(string sourceName, DateTimeOffset lastTagSequenceTime, IPersistedAlarmRecord alarmRecord)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(sourceName, nameof(sourceName));

            logger.LogTrace(Resource.Log_AlarmManager_AddOrUpdateAlarmRecordIn);

            IPersistedAlarmLastRecord alarmLastRecord;

            // The lookup and the add share one lock, as the records are saved by parallel workers.
            lock (alarmLastRecords)
            {
                if (!alarmLastRecords.TryGetValue(sourceName, out alarmLastRecord))
                {
                    // A null result is not cached, so a later call for the same source name asks the
                    // store again.
                    alarmLastRecord = this.tagStore.FindOrCreateAlarmLastRecord(sourceName, lastTagSequenceTime, alarmRecord);

                    // Sometimes the tag could have been removed before we got to collect it's alarm event
                    if (alarmLastRecord != null)
                    {
                        // we're saving the last value so that we can determine if we need to 
                        // update the database later
                        alarmLastRecords.Add(sourceName, alarmLastRecord);
                    }
                }
            }

            // AlarmLastRecordFieldsChanged copies every differing field onto the cached record
            // before the store writes it.
            if (alarmLastRecord != null && AlarmLastRecordFieldsChanged(alarmRecord, alarmLastRecord, lastTagSequenceTime))
            {
                this.tagStore.UpdateAlarmLastRecord(alarmLastRecord);
            }

            logger.LogTrace(Resource.Log_AlarmManager_AddOrUpdateAlarmRecordOut);
        }

        public PersistedAlarmLastRecord RetrieveAlarmTagLastSampleRecord(string sourceName)
        {
            return this.tagStore.RetrieveAlarmLastRecord(sourceName);
        }

        private static bool ClusterFieldsChanged(
            DateTimeOffset lastSequenceTime,
            DateTimeOffset lastConfigChangeTime,
            IPersistedCluster persistedCluster)
        {
            var isClusterChanged = false;
            // Both fields are always compared so each one is copied, even after the first
            // difference is found.
            if (persistedCluster.LastClusterSequenceTime != lastSequenceTime)
            {
                persistedCluster.LastClusterSequenceTime = lastSequenceTime;
                isClusterChanged = true;
            }

            if (persistedCluster.LastTagConfigurationChangeTime != lastConfigChangeTime)
            {
                persistedCluster.LastTagConfigurationChangeTime = lastConfigChangeTime;
                isClusterChanged = true;
            }

            return isClusterChanged;
        }

        private static bool AlarmLastRecordFieldsChanged(
            IPersistedAlarmRecord newRecord,
            IPersistedAlarmLastRecord currentRecord,
            DateTimeOffset lastTagSequenceTime)
        {
            var isAlarmLastRecordChanged = false;

            if (currentRecord.EventTime != newRecord.EventTime)
            {
                currentRecord.EventTime = newRecord.EventTime;
                isAlarmLastRecordChanged = true;
            }

            if (currentRecord.ReceiptTime != newRecord.ReceiptTime)
            {
                currentRecord.ReceiptTime = newRecord.ReceiptTime;
                isAlarmLastRecordChanged = true;
            }

            if (currentRecord.IsAcknowledged != newRecord.Value.IsAcknowledged)
            {
                currentRecord.IsAcknowledged = newRecord.Value.IsAcknowledged;
                isAlarmLastRecordChanged = true;
            }

            if (currentRecord.IsDisabled != newRecord.Value.IsDisabled)
            {
                currentRecord.IsDisabled = newRecord.Value.IsDisabled;
                isAlarmLastRecordChanged = true;
            }

            if (currentRecord.IsGood != newRecord.Value.IsGood)
            {
                currentRecord.IsGood = newRecord.Value.IsGood;
                isAlarmLastRecordChanged = true;
            }

            if (currentRecord.IsMultiple != newRecord.Value.IsMultiple)
            {
                currentRecord.IsMultiple = newRecord.Value.IsMultiple;
                isAlarmLastRecordChanged = true;
            }

            if (currentRecord.IsOn != newRecord.Value.IsOn)
            {
                currentRecord.IsOn = newRecord.Value.IsOn;
                isAlarmLastRecordChanged = true;
            }

            // State is stored as its ToString text, so the comparison is on that text
            // rather than on the typed value.
            if (currentRecord.State != newRecord.Value.State.ToString())
            {
                currentRecord.State = newRecord.Value.State.ToString();
                isAlarmLastRecordChanged = true;
            }

            // A change in the sequence time alone is enough to cause a database write.
            if (currentRecord.LastTagSequenceTime != lastTagSequenceTime)
            {
                currentRecord.LastTagSequenceTime = lastTagSequenceTime;
                isAlarmLastRecordChanged = true;
            }

            return isAlarmLastRecordChanged;
        }

        [SuppressMessage(
            "Microsoft.Maintainability",
            "CA1502:AvoidExcessiveComplexity",
            Justification = "Needs DI refactoring")]
        private void AddOrUpdateAlarmTag(IAlarmTag alarmTag)
        {
            CollectorAlarmTag collectorAlarmTag;

            // Runs inside Parallel.ForEach; the lookup and the add share one lock, so the same
            // source name appearing twice in one call is added once and found the second time.
            lock (alarmTags)
            {
                // Create an entry in the dictionary if it doesn't exist
                if (!alarmTags.TryGetValue(alarmTag.SourceName, out collectorAlarmTag))
                {
                    // Create a tag
                    var persistedTag = this.tagStore.FindOrCreateAlarmTag(alarmTag);

                    // Existing tags are not refreshed from the new definition; only their deletion
                    // marks are cleared.
                    collectorAlarmTag = new CollectorAlarmTag(alarmTag, persistedTag);

                    alarmTags.Add(alarmTag.SourceName, collectorAlarmTag);
                }
                else
                {
                    // Clearing the mark set at the start of AddOrUpdateAlarmTags keeps the tag from
                    // being marked Removed afterwards, and a Removed mark from an earlier call that
                    // tidy-up has not yet acted on is taken back.
                    collectorAlarmTag.ReadyForDeletion = false;
                    if (collectorAlarmTag.TargetStatus == TagStatus.Removed) collectorAlarmTag.TargetStatus = TagStatus.Unknown;
                }
            }
        }

        private void TidyUpDeletedTags()
        {
            // Copy the tags into an array first since we are going to be removing items from the dictionary during the loop
            var tagsToDelete = alarmTags.Values.Where(t => t.TargetStatus == TagStatus.Removed).ToArray();
            // The store delete comes before the in-memory entry is dropped, so if RemoveAlarmTag
            // throws, that tag and the remaining ones in the array stay cached and are retried by
            // the next tidy-up.
            foreach (var tag in tagsToDelete)
            {
                // 1. Delete all records for the ids

                this.tagStore.RemoveAlarmTag(tag.Id);

                // 2. Remove from the collection
                this.alarmTags.Remove(tag.SourceName);
            }
        }

    }
}
