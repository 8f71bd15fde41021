namespace JaldeMex.HistorianConnector.Citect
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using JaldeMex.Data.CitectClient;
    using JaldeMex.Diagnostics;
    using JaldeMex.HistorianConnector.Citect.Properties;

    /// <summary>
    ///     Alarm reader for Citect, implementing the <see cref="IConnectorAlarmReader"/> reader.
    /// </summary>
    public class CitectConnectorAlarmReader : IConnectorAlarmReader
    {
        /// <summary>
        ///     The Citect filter for reading all tags, regardless of if they are marked for historization.
        /// </summary>
        private const string CitectFilterAll = "*";

        /// <summary>
        ///     The Citect filter for reading only tags marked for historization.
        /// </summary>
        private const string CitectFilterHistorizeOnly = "HISTORIAN=1";

        /// <summary>
        ///     The provider system.
        /// </summary>
        private const string ProviderSystem = "Citect";

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILogger logger = LogManager.GetLogger(Resource.Logger_CitectAlarmReaderClass);

        /// <summary>
        ///     The Citect version that supports the tag property that reports if a tag should be historized.
        /// </summary>
        private static readonly Version citectVersionWithHistorianFlag = new Version(7, 30);

        /// <summary>
        ///     The .NET interface for the Citect corporation's SCADA system.
        /// </summary>
        private readonly ICitectConnectionFactory connectionFactory;

        /// <summary>
        ///     The citect connection.
        /// </summary>
        private readonly IAlarmReader citectConnection;

        /// <summary>
        ///     The parsed cluster filter.
        /// </summary>
        private readonly IEnumerable<string> parsedClusters;

        /// <summary>
        ///     The citect clusters collection.
        /// </summary>
        private IReadOnlyCollection<string> citectClusters;

        /// <summary>
        ///     Whether all tags should be read (otherwise just those with a HISTORIZATION field of 1.)
        /// </summary>
        private readonly bool allTags;

        /// <summary>
        ///     The alarm manager.
        /// </summary>
        private readonly IAlarmManager alarmManager;

        /// <summary>
        ///     Observes new events coming in from the Citect Alarm.
        /// </summary>
        private readonly CitectAlarmEventObserver observer;

        /// <summary>
        ///     The state. Cached to reestablish state after shutdown.
        /// </summary>
        private ConnectionState state;

        /// <summary>
        ///     Whether resources have been cleaned up
        /// </summary>
        private bool disposed;

        /// <summary>
        /// The list of clusters with no alarm server.
        /// </summary>
        private List<string> clustersWithNoAlarmServer = new List<string>();

        /// <summary>
        ///     Initializes a new instance of the <see cref="CitectConnectorAlarmReader"/> class.
        /// </summary>
        /// <param name="connectionString">
        ///     The connectionString.
        /// </param>
        /// <param name="alarmManager">
        /// The alarm Manager.
        /// </param>
        /// <param name="clusterFilter">
        ///     The cluster Filter.
        /// </param>
        /// <param name="allTags">
        ///     Whether to retrieve all tags from Citect. If false, the function will use the Historize value from Citect 
        ///     (if the citect version is 7.30 or higher) to only return tags for historization.
        /// </param>
        /// <param name="sourceDetails">
        ///     The source Details.
        /// </param>
        public CitectConnectorAlarmReader(string connectionString, IAlarmManager alarmManager, string clusterFilter, bool allTags, params string[] sourceDetails)
        {
            // Validate the required inputs 
            ThrowHelper.ThrowIfArgumentNull(sourceDetails, nameof(sourceDetails));
            ThrowHelper.ThrowIfArgumentNull(alarmManager, nameof(alarmManager));
            this.allTags = allTags;
            this.alarmManager = alarmManager;

            // Create other required objects
            this.connectionFactory = new CitectConnectionFactory(connectionString, logger);
            this.citectConnection = this.connectionFactory.CreateAlarmReader();
            this.CitectFields = new CitectDataSourceFields();
            // sourceDetails must hold at least one element. Only the first element is used, and it
            // becomes the node name.
            this.CitectFields.NodeName = sourceDetails[0];
            this.observer = new CitectAlarmEventObserver(
                TimeSpan.FromDays(Settings.Default.MaxBackfillRange),
                Settings.Default.MaxRecordsToRead);
            // The observer reads the tags whose events pass with the same filter as ReadAlarmTags.
            this.observer.IsHistorize = !allTags;

            // Clusters must be parsed last, because they may need to call other methods for defaults.
            this.parsedClusters = ParseClusterFilter(clusterFilter);

            logger.LogTrace(Resource.Log_ParametersDuringCreation, this.GetType().Name, connectionString.CensorPasswordFromConnectionString(), clusterFilter);
        }

        /// <summary>
        ///     State change of the connection.
        /// </summary>
        public event EventHandler<HistorianConnector.ConnectionStateChangedEventArgs> StateChanged;

        /// <summary>
        ///     Gets Citect fields.
        /// </summary>
        public IDataSourceFields CitectFields { get; private set; }

        /// <summary>
        /// Gets the citect clusters.
        /// </summary>
        public IReadOnlyCollection<string> CitectClusters
        {
            get
            {
                return this.citectClusters;
            }
        }

        /// <summary>
        ///     Gets cached alarm tags, e.g. for setting priority.
        /// </summary>
        public IEnumerable<IConnectorAlarmTag> AlarmTags
        {
            get { return this.alarmManager.GetAlarmTags(); }
        }

        public ConnectionState State
        {
            get
            {
                // Reading State has a side effect. It caches the live connection state and raises
                // StateChanged whenever that state differs from the cached value, so each read of
                // this property (Open and Close read it several times) can fire the event.
                var initialState = this.state;

                this.state = this.citectConnection.State;
                if (this.state != initialState && this.StateChanged != null)
                {
                    this.StateChanged(this, new ReaderConnectionStateChangedEventArgs { OldState = initialState, NewState = this.state });
                }

                return this.state;
            }
        }

        public IAlarmManager AlarmManager
        {
            get
            {
                return this.alarmManager;
            }
        }

        /// <summary>
        ///     Reads Alarm tags from Citect.
        /// </summary>
        /// <returns> The <see cref="IReadOnlyCollection{T}" />. </returns>
        public IReadOnlyCollection<IAlarmTag> ReadAlarmTags()
        {
            logger.LogTrace(Resource.Log_ReadTagsIn);

            this.CitectFields.ProviderSystemVersion = this.citectConnection.Version;
            this.CitectFields.ProviderSystemName = ProviderSystem;
            // The provider fields are refreshed from the live connection on every call.
            this.CitectFields.ApplicationName = this.citectConnection.BaseConnection.ExecuteCicode(new CicodeCommandDefinition("ProjectInfo", new IConvertible[] { "0", "0" }));

            var filter = this.allTags ? CitectFilterAll : CitectFilterHistorizeOnly;

            // When reading Citect tags before Citect V7.30, tag historian information is not relevant, so read all tags
            if (this.citectConnection.Version < citectVersionWithHistorianFlag)
            {
                // Before 7.30 the historian flag does not exist, so all tags are read even when
                // allTags is false, and the observer is told not to use historization. Nothing
                // here sets IsHistorize back to true.
                filter = CitectFilterAll;
                this.observer.IsHistorize = false;
            }

            List<CitectAlarmTag> retrievedAlarms = new List<CitectAlarmTag>();
            
            // This variable is declared outside the try block in order to be used in the catch block in order to determine the cluster that the tags were retrieved for when the exception is thrown.
            string clusterToRetrieveTags = string.Empty;
            
            try
            {
                // This call is paired with ProcessAlarmUpdates at the end of the method. When an
                // exception is rethrown below, that closing call is not reached.
                this.AlarmManager.StartOfPotentialAlarmUpdates();
                IReadOnlyCollection<string> availableClusters = this.citectConnection.FindActiveClusters();

                this.citectClusters = this.ClustersToRetrieveTags(this.parsedClusters.ToList(), availableClusters);

                if (this.clustersWithNoAlarmServer.Count > 0)
                {
                    // Clusters previously found without an alarm server are excluded before any
                    // read.
                    this.citectClusters = this.citectClusters.Except(this.clustersWithNoAlarmServer).ToList();
                }

                foreach (var citectCluster in this.citectClusters)
                {
                    if (!this.clustersWithNoAlarmServer.Contains(citectCluster))
                    {
                        // Recorded before the read so that the catch block knows which cluster the
                        // failing read was for.
                        clusterToRetrieveTags = citectCluster;
                        retrievedAlarms.AddRange(this.citectConnection.BaseConnection.Read<CitectAlarmTag>("Alarm", filter, citectCluster));
                    }
                }
                
                logger.LogInfo(Resource.Log_CountAlarmTagsFound, retrievedAlarms.Count);

                if (retrievedAlarms.Count == 0)
                {
                    logger.LogWarning(Resource.Log_NoAlarmTagsFound);
                }
            }
            catch (CitectException ex)
            {
                // This error code is thrown when a Cluster server is not running an Alarm Service - 
                // for example in situations where a Citect I/O server is in a cluster but not running an alarm server.
                if (ex.ErrorCode == CitectApiError.DataBrowseNoNextCluster || ex.ErrorCode == CitectApiError.ClusterNoServer)
                {
                    // The failed cluster is taken out of this call's list and recorded in
                    // clustersWithNoAlarmServer, but the exception is still rethrown, so tags
                    // already read from earlier clusters in this call are discarded. The next call
                    // skips the recorded cluster. Entries are never removed from that list here,
                    // so the cluster stays excluded for the life of this instance.
                    this.citectClusters = this.citectClusters.Where(a => a != clusterToRetrieveTags).ToList();
                    this.clustersWithNoAlarmServer.Add(clusterToRetrieveTags);
                }

                logger.LogException(ex, Resource.Exception_CitectExceptionAsArg, ex.Message, ex.ErrorCode);
                throw;
            }
            catch (Win32Exception ex)
            {
                logger.LogException(ex, Resource.Exception_Win32ExceptionAsArg, ex.Message, ex.NativeErrorCode);
                throw;
            }

            foreach (var alarm in retrievedAlarms)
            {
                var tagName = alarm.ToFullTagName();
                logger.LogTrace(Resource.Log_ConvertingTag, tagName);

                // TargetName and SourceName are both set to the full tag name. ReadEvents relies
                // on SourceName to match events to tags.
                alarm.SourceName = tagName;

                // Setting the target name to be the same as the source name for all Citect tags at this point.
                alarm.TargetName = tagName;
            }

            logger.LogTrace(Resource.Log_ReadTagsOut, retrievedAlarms.Count);

            // Finish the updating of our alarm update cache
            this.alarmManager.AddOrUpdateAlarmTags(retrievedAlarms);

            // This must run after AddOrUpdateAlarmTags, because RestoreConfiguredAlarmEventDetails
            // walks AlarmManager.GetAlarmTags() and only restores tags that are already cached.
            if (this.RestoreConfiguredClusterDetails())
            {
                // It's time to reinit the observer to the last configuration change and cluster change sequence times
                // only if we successfully retrieved details from the store.
                this.RestoreConfiguredAlarmEventDetails();
            }

            this.AlarmManager.ProcessAlarmUpdates();

            return retrievedAlarms;
        }

        /// <summary>
        ///     Read <see cref="AlarmEvent" />s from Citect.
        /// </summary>
        /// <param name="cluster">
        ///     The cluster from which to read events.
        /// </param>
        /// <returns>
        ///     The <see cref="AlarmEventSample" />.
        /// </returns>
        public IReadOnlyCollection<AlarmEventSample> ReadEvents(string cluster)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(cluster, nameof(cluster));

            List<AlarmEvent> allCitectAlarms = new List<AlarmEvent>();
            List<AlarmEventSample> results = new List<AlarmEventSample>();

            try
            {
                // An empty entry means no cluster filter was configured, so any cluster is
                // accepted. Otherwise the cluster must appear in the filter, ignoring case. A
                // cluster that does not match returns an empty list and leaves the store
                // untouched.
                if (this.parsedClusters.Contains(string.Empty) || this.parsedClusters.Contains(cluster, StringComparer.OrdinalIgnoreCase))
                {
                    // Only Set, Clear and Acknowledge events are kept. Every other event type
                    // is dropped before conversion.
                    allCitectAlarms.AddRange(
                        this.citectConnection
                            .ReadAlarmEvents(cluster, this.observer)
                            .Where(alarm => alarm.EventType == AlarmEvent.AlarmEventType.Set || alarm.EventType == AlarmEvent.AlarmEventType.Clear || alarm.EventType == AlarmEvent.AlarmEventType.Acknowledge)
                            .ToList());

                    // Events whose tag configuration the observer does not know are dropped, so
                    // only validEvents are converted and counted.
                    List<AlarmEvent> validEvents = allCitectAlarms.Select(alarm => new { Alarm = alarm, TagConfiguration = this.observer.GetAlarmTagConfiguration(alarm) })
                        .Where(alarmWithConfiguration => alarmWithConfiguration.TagConfiguration != null)
                        .Select(alarmWithConfiguration => alarmWithConfiguration.Alarm)
                        .ToList();

                    // Retrieve only those CitectAlarmTag's that have events
                    foreach (var alarmTag in this.AlarmTags.Where(t => String.Equals(t.Cluster, cluster, StringComparison.OrdinalIgnoreCase)))
                    {
                        // The match is an exact, case-sensitive string comparison against
                        // SourceName, unlike the case-insensitive cluster checks. For example,
                        // cluster "C1" and tag "T1" give "C1.T1". This check runs once per tag for
                        // every valid event.
                        var citectEvents = validEvents.Where(rec => string.Format(CultureInfo.InvariantCulture, "{0}.{1}", rec.Cluster, rec.Tag) == alarmTag.SourceName).ToList();
                        
                        if (citectEvents != null && citectEvents.Count > 0)
                        {
                            results.AddRange(alarmTag.ToAnalyticsAlarmEventRecord(citectEvents, this.CitectFields));
                            // Marks the tag for SaveToStore, which writes its last sample and
                            // transitions and then clears the flag.
                            alarmTag.HasEvents = true;   
                        }
                    }

                    logger.LogTrace(Resource.Log_EventCount, validEvents.Count);

                    // Only save once everything's verified
                    this.SaveToStore();
                }
            }
            catch (CitectException ex)
            {
                logger.LogException(ex, Resource.Exception_CitectExceptionAsArg, ex.Message, ex.ErrorCode);
                throw;
            }
            catch (Win32Exception ex)
            {
                logger.LogException(ex, Resource.Exception_Win32ExceptionAsArg, ex.Message, ex.NativeErrorCode);
                throw;
            }

            return results;
        }

        /// <summary>
        ///     Explicitly opens the connection
        /// </summary>
        /// <returns> The <see cref="bool" /> . </returns>
        public bool Open()
        {
            logger.LogTrace(Resource.Log_OpenIn);
            if (this.State != ConnectionState.Open)
            {
                logger.LogInfo(Resource.Log_OpeningConnection);
                try
                {
                    // Open failures are logged and swallowed. The return value reports the outcome
                    // through State.
                    this.citectConnection.Open();
                }
                catch (CitectException ex)
                {
                    logger.LogException(ex, Resource.Exception_CitectException);
                }
                catch (Win32Exception ex)
                {
                    logger.LogException(ex, Resource.Exception_Win32Exception);
                }
            }

            logger.LogTrace(Resource.Log_OpenOut, this.State == ConnectionState.Open);
            return this.State == ConnectionState.Open;
        }

        /// <summary>
        ///     Explicitly closes the connection
        /// </summary>
        public void Close()
        {
            logger.LogTrace(Resource.Log_CloseIn);
            if (this.State == ConnectionState.Open)
            {
                logger.LogInfo(Resource.Log_ClosingConnection);
                try
                {
                    // Close failures are only trace-logged and are never rethrown.
                    this.citectConnection.Close();
                }
                catch (CitectException ex)
                {
                    logger.LogTrace(Resource.Exception_CitectExceptionAsArg, ex.Message, ex.ErrorCode);
                }
                catch (Win32Exception ex)
                {
                    logger.LogTrace(Resource.Exception_Win32ExceptionAsArg, ex.Message, ex.ErrorCode);
                }
            }

            logger.LogTrace(Resource.Log_CloseOut);
        }

        /// <summary>
        /// Performs dispose
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Saves the necessary alarm details to the store.
        /// </summary>
        public void SaveToStore()
        {
            // Save the cluster sequence data we have at this time
            IDictionary<string, DateTimeOffset> states = this.observer.LastClusterConfigurationChangeTimes;
            // For every cluster the observer has seen (each read checks its configuration first,
            // also on versions that keep only per-tag sequence times), this stores its last
            // sequence time together with its last tag configuration change time.
            foreach (string cluster in states.Keys)
            {
                this.AlarmManager.AddOrUpdateCluster(cluster, this.observer.GetLastClusterSequenceTime(cluster), states[cluster]);
            }

            // Save alarm tag records to the store
            Parallel.ForEach(this.AlarmManager.GetAlarmTags().Where(t => t.HasEvents), (alarmTag) =>
            {
                BasicTag tag = new BasicTag(alarmTag.Cluster, alarmTag.Tag, alarmTag.Comment);
                string tagName = tag.ToFullTagName();

                IPersistedAlarmRecord lastSample;
                if (this.observer.TryGetLastSample(tag, out lastSample))
                {
                    // Add or update the alarm record
                    DateTimeOffset tagSequenceTime = this.observer.GetLastTagSequenceTime(tag);
                    this.AlarmManager.AddOrUpdateAlarmRecord(tagName, tagSequenceTime, lastSample);
                }

                // We need to keep the transitions from the last raise, since Citect trends don't have a start point if unchanged between reads.
                IEnumerable<AlarmTransition> lastRaiseTransitions;
                if (this.observer.TryGetLastRaiseTransitions(tag, out lastRaiseTransitions))
                {
                    // Cleanup from our last save
                    this.AlarmManager.RemoveAlarmTransitions(tagName);
                    this.AlarmManager.AddAlarmTransition(tagName, lastRaiseTransitions);
                }

                // Cleared even when no sample or transitions were found, so a tag is saved at most
                // once per batch of events that marked it.
                alarmTag.HasEvents = false;
            });
        }

        private static IEnumerable<string> ParseClusterFilter(string clusterFilter)
        {
            if (String.IsNullOrWhiteSpace(clusterFilter))
            {
                // A single empty entry stands for "no filter": every active cluster is read, and
                // ReadEvents accepts any cluster.
                return new string[] { String.Empty };
            }

            // A comma-separated list is trimmed, and blank and "*" entries are dropped, then exact
            // duplicates are removed with a case-sensitive comparison. For example, "A, B,,*,A"
            // gives ["A","B"], and ",*" gives an empty list, which matches no cluster at all.
            if (clusterFilter.Contains(","))
            {
                string[] split = clusterFilter.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                return split.Select(cluster => cluster.Trim())
                    .Where(cluster => !string.IsNullOrWhiteSpace(cluster) && cluster != "*")
                    .Distinct().ToList();
            }

            // A single value is kept as is, untrimmed. A lone "*" is therefore kept as a literal
            // name rather than treated as a wildcard.
            return new string[] { clusterFilter };
        }

        private static CitectAlarmType ParseAlarmType(string alarmType)
        {
            // Blank or unknown types are logged and mapped to -1 instead of throwing, so restoring
            // the other tags continues. Upper-casing with the invariant culture keeps the match
            // independent of the current culture.
            if (string.IsNullOrWhiteSpace(alarmType))
            {
                logger.LogError(Resource.Log_AlarmTypeNotFound, alarmType);
                return CitectAlarmType.Unknown;
            }

            string alarmTypeUpper = alarmType.ToUpperInvariant();

            switch (alarmTypeUpper)
            {
                case "DIGITAL":
                    return CitectAlarmType.Digital;
                case "ANALOG":
                    return CitectAlarmType.Analog;
                case "ADVANCED":
                    return CitectAlarmType.Advanced;
                case "MULTIDIGITAL":
                    return CitectAlarmType.MultiDigital;
                case "ARGYLEANALOG":
                    return CitectAlarmType.ArgyleAnalog;
                case "TIMESTAMPED":
                    return CitectAlarmType.TimeStamped;
                case "TIMESTAMPEDDIGITAL":
                    return CitectAlarmType.TimeStampedDigital;
                case "TIMESTAMPEDANALOG":
                    return CitectAlarmType.TimeStampedAnalog;
                default:
                    logger.LogError(Resource.Log_AlarmTypeNotFound, alarmType);
                    return CitectAlarmType.Unknown;
            }
        }

        /// <summary>
        /// Dispose of our resources.
        /// </summary>
        /// <param name="disposing">
        /// Whether we're being disposed (or finalized)
        /// </param>
        private void Dispose(bool disposing)
        {
            // Repeated Dispose calls are no-ops. Close runs before the connection is disposed,
            // because Close reads the connection's state.
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.Close();

                if (this.citectConnection != null)
                {
                    this.citectConnection.Dispose();
                }
            }

            this.disposed = true;
        }

        /// <summary>
        /// Restore the saved configuration (including the cluster sequence time) using the cached configuration information.
        /// </summary>
        /// <returns>
        /// Whether any cluster state was saved.
        /// </returns>
        private bool RestoreConfiguredClusterDetails()
        {
            bool clusterStateSaved = false;

            // Restore the cluster to sequence time offsets we retrieved from the store
            IReadOnlyCollection<PersistedCluster> persistedClusters = this.AlarmManager.RetrieveClusterDataStructure();
            foreach (PersistedCluster persistedCluster in persistedClusters)
            {
                var cluster = persistedCluster.Cluster;
                var lastClusterSequenceTime = persistedCluster.LastClusterSequenceTime;
                var lastTagConfigurationChangeTime = persistedCluster.LastTagConfigurationChangeTime;

                if (!string.IsNullOrWhiteSpace(cluster))
                {
                    this.observer.SetLastClusterSequenceTime(persistedCluster.Cluster, lastClusterSequenceTime);
                    this.observer.UpdateLastConfigurationChangeTime(persistedCluster.Cluster, lastTagConfigurationChangeTime);
                }

                // This is set for every stored row, including rows with a blank cluster that are
                // skipped above. The result is true whenever the store returned any row at all.
                clusterStateSaved = true;
            }

            return clusterStateSaved;
        }

        /// <summary>
        /// Restores the configured alarm event details.
        /// </summary>
        private void RestoreConfiguredAlarmEventDetails()
        {
            foreach (var alarmTag in this.AlarmManager.GetAlarmTags())
            {
                var storeAlarmTag = this.AlarmManager.RetrieveAlarmTagDetails(alarmTag.SourceName);

                BasicAlarmTag basicAlarmTag = new BasicAlarmTag();
                // A tag with no stored details gets no configuration, sample or transitions
                // restored.
                if (storeAlarmTag != null)
                {
                    basicAlarmTag.Cluster = storeAlarmTag.Cluster;
                    basicAlarmTag.Tag = storeAlarmTag.Tag;
                    basicAlarmTag.Area = storeAlarmTag.Area;
                    basicAlarmTag.Category = storeAlarmTag.Category;
                    basicAlarmTag.Item = storeAlarmTag.Item;
                    basicAlarmTag.Name = storeAlarmTag.Name;
                    basicAlarmTag.Priority = storeAlarmTag.Priority;
                    basicAlarmTag.AlarmType = ParseAlarmType(storeAlarmTag.AlarmType);
                    this.observer.SetAlarmTagConfiguration(basicAlarmTag);

                    // Make sure the sample has been hydrated and isn't empty
                    var lastAlarmRecord = this.AlarmManager.RetrieveAlarmTagLastSampleRecord(alarmTag.SourceName);
                    if (lastAlarmRecord != null)
                    {
                        // Wish we could do an implicit cast, but interface explicit implementation doesn't provide that with a Citect assy in the way
                        AlarmState state;
                        // When the stored state does not parse, the last sample is not restored,
                        // but the tag sequence time below still is.
                        if (Enum.TryParse(lastAlarmRecord.State, true, out state))
                        {
                            var lastValue = new AlarmQueryValue(lastAlarmRecord.IsGood, lastAlarmRecord.IsDisabled, lastAlarmRecord.IsMultiple, lastAlarmRecord.IsOn, lastAlarmRecord.IsAcknowledged, state);
                            var restoredSample = new SequenceOfEventsRecord
                            {
                                Cluster = storeAlarmTag.Cluster,
                                Tag = storeAlarmTag.Tag,
                                EventTime = lastAlarmRecord.EventTime,
                                ReceiptTime = lastAlarmRecord.ReceiptTime,
                                Value = lastValue
                            };
                            this.observer.UpdateLastSample(basicAlarmTag, restoredSample);
                        }

                        // Restore the high-precision tag sequence times
                        this.observer.SetLastTagSequenceTime(basicAlarmTag, lastAlarmRecord.LastTagSequenceTime);
                    }

                    var lastAlarmRecordTransitions = this.AlarmManager.RetrieveAlarmTransitions(alarmTag.SourceName);
                    foreach (PersistedAlarmTransition lastAlarmRecordTransition in lastAlarmRecordTransitions)
                    {
                        CitectCondition condition;
                        CitectSubCondition subCondition;
                        // Each transition is restored only when both its condition and
                        // sub-condition parse. Unparseable transitions are skipped one by one.
                        if (Enum.TryParse(lastAlarmRecordTransition.Condition, true, out condition) && Enum.TryParse(lastAlarmRecordTransition.SubCondition, true, out subCondition))
                        {
                            var transitionRecord = new AlarmTransition(condition, subCondition, lastAlarmRecordTransition.Time, lastAlarmRecordTransition.DateTimeOffsetMinutes, lastAlarmRecordTransition.AlarmId) { Acknowledged = lastAlarmRecordTransition.Acknowledged, Cleared = lastAlarmRecordTransition.Cleared };
                            this.observer.UpdateLastRaiseTransition(basicAlarmTag, condition, transitionRecord);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The clusters to retrieve tags.
        /// </summary>
        /// <param name="parsedClusters">
        /// The parsed clusters.
        /// </param>
        /// <param name="availableClusters">
        /// The available clusters.
        /// </param>
        /// <returns>
        /// The collection of clusters to retrieve tags.
        /// </returns>
        private IReadOnlyCollection<string> ClustersToRetrieveTags(List<string> parsedClusters, IReadOnlyCollection<string> availableClusters)
        {
            List<string> clustersToUse = new List<string>();
            // Only this exact single-empty form returns every available cluster, and it skips the
            // IsClusterActive check.
            if (parsedClusters.Count == 1 && parsedClusters.Contains(string.Empty))
            {
                return availableClusters;
            }

            foreach (var cluster in parsedClusters)
            {
                // Need to distinguish between global project (no cluster) and invalid cluster instances.
                if (String.IsNullOrEmpty(cluster) || availableClusters.Contains(cluster, StringComparer.OrdinalIgnoreCase))
                {
                    // Also filter out inactive clusters (we know from our internal cluster test than this query does not generate any error logs).
                    if (string.IsNullOrEmpty(cluster) || this.citectConnection.IsClusterActive(cluster))
                    {
                        clustersToUse.Add(cluster);
                    }
                    else
                    {
                        // Inactive and unknown clusters are only logged. The remaining configured
                        // clusters are still used.
                        logger.LogWarning(Resource.Log_ClusterIsUnavailable, cluster);
                    }
                }
                else
                {
                    logger.LogError(Resource.Log_ClusterNotFound, cluster);
                }
            }

            return clustersToUse;
        }
    }
}
