/*
 * Keeps one CollectorTrendTag per source name and syncs it with a backing ITagStore.
 * AddOrUpdateTrendTags runs a mark-and-sweep: it flags every known tag, unflags each one present
 * in the new batch, adds new ones, and marks the leftovers for deletion. Callers then report
 * target status and sample times per tag, and each change sets FlushRequired. ProcessTrendUpdates
 * first drops tags whose deletion has succeeded, then writes every flagged record to the store in
 * one batch. StartOfPotentialTrendUpdates clears the flags, so only changes made after it are
 * written.
 */
namespace JaldeMex.HistorianConnector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Diagnostics;
    using JaldeMex.HistorianConnector.Properties;

    public sealed class TrendTagManager : ITagManager
    {
        private static readonly ILogger logger = LogManager.GetLogger("vjcHist.TrendManager");
        /// <summary>
        /// Keyed by SourceName; a duplicate source name in one batch updates the entry the first
        /// occurrence created.
        /// </summary>
        private readonly IDictionary<string, CollectorTrendTag> trendTags = new Dictionary<string, CollectorTrendTag>();
        private readonly ITagStore tagStore;

        public TrendTagManager()
            : this(new InMemoryTagStore())
        {
        }

        public TrendTagManager(ITagStore tagStore)
        {
            ThrowHelper.ThrowIfArgumentNull(tagStore, "tagStore");
            this.tagStore = tagStore;
        }

        public IEnumerable<IConnectorTrendTag> TrendTags
        {
            // A live view of the dictionary, so it must not be enumerated while
            // AddOrUpdateTrendTags or ProcessTrendUpdates adds or removes entries.
            get { return this.trendTags.Values; }
        }

        public void Initialize()
        {
            TrendTagManager.logger.LogTrace(Resource.Log_TagManager_InitializeIn);

            TrendTagManager.logger.LogTrace(Resource.Log_TagManager_InitializeOut);
        }

        public void AddOrUpdateTrendTags(IReadOnlyCollection<ITrendTag> tags)
        {
            ThrowHelper.ThrowIfArgumentNull(tags, "tags");

            TrendTagManager.logger.LogTrace(Resource.Log_TagManager_AddOrUpdateTrendTagsIn, tags.Count);

            // Flag all tags for deletion and then unflag them once they are processed below
            foreach (var trendTag in this.trendTags.Values)
            {
                trendTag.ReadyForDeletion = true;
            }

            // Null tags and blank source names are skipped, so an existing tag whose source is
            // only given that way stays flagged and gets marked for deletion.
            foreach (var tag in tags.Where(t => t != null && !string.IsNullOrWhiteSpace(t.SourceName)))
            {
                try
                {
                    this.AddOrUpdateTrendTag(tag);
                }
                catch (Exception e)
                {
                    TrendTagManager.logger.LogException(e, Resource.Exception_TagManager_AddingTag, tag.SourceName);
                    // Rethrowing ends the batch early, so the marking step below is skipped and
                    // the remaining tags keep ReadyForDeletion set.
                    throw;
                }
            }

            // Mark all tags still flagged as ready for deletion for deletion
            foreach (var trendTag in this.trendTags.Values.Where(t => t.ReadyForDeletion))
            {
                // Only the status changes here; the entry is removed later by TidyUpDeletedTags
                // once its status becomes SuccessfullyDeleted.
                trendTag.TargetStatus = TagStatus.MarkedForDeletion;
            }

            TrendTagManager.logger.LogTrace(Resource.Log_TagManager_AddOrUpdateTrendTagsOut);
        }

        public void UpdateTrendTagStartTime(IConnectorTrendTag tag, DateTimeOffset startTime, bool sampleRetrieved, bool force)
        {
            ThrowHelper.ThrowIfArgumentNull(tag, "tag");

            // Tags not created by this manager are ignored silently.
            var updatedTag = tag as CollectorTrendTag;
            if (updatedTag == null)
            {
                return;
            }

            // Force overwrites both times, even if that moves them backwards.
            if (force)
            {
                TrendTagManager.logger.LogTrace(Resource.Log_TagManger_TagHasOldestTime, tag.SourceName, startTime);
                updatedTag.OldestSampleTime = startTime;
                updatedTag.FlushRequired = true;
            }

            // The flag only ever goes from false to true here.
            if (sampleRetrieved && !updatedTag.PersistedTag.SampleRetrieved)
            {
                updatedTag.PersistedTag.SampleRetrieved = true;
                updatedTag.FlushRequired = true;
            }

            // Without force, the last time only advances: if the last time is 10:00, a start of
            // 09:00 changes nothing, while 11:00 sets it and requests a flush.
            if (force || updatedTag.LastSampleTime < startTime)
            {
                TrendTagManager.logger.LogTrace(Resource.Log_TagManager_TagLastSampleTime, tag.SourceName, startTime);
                updatedTag.LastSampleTime = startTime;
                updatedTag.FlushRequired = true;
            }
        }

        public void UpdateTrendTagStatus(IConnectorTrendTag tag, TagStatus status, uint targetKey)
        {
            ThrowHelper.ThrowIfArgumentNull(tag, "tag");

            var updatedTag = tag as CollectorTrendTag;
            if (updatedTag == null)
            {
                return;
            }

            // Logs only an actual change, but always assigns.
            if (status != tag.TargetStatus || targetKey != tag.TargetKey)
            {
                TrendTagManager.logger.LogTrace(Resource.Log_TagManager_TrendTagStatusUpdated, tag.SourceName, status, targetKey);
            }

            updatedTag.TargetStatus = status;
            updatedTag.TargetKey = targetKey;
        }

        /// <summary>
        /// Resets every tag to WaitingToBeCreated with key 0, including tags marked for deletion.
        /// </summary>
        public void ClearTrendTagTargetKeys()
        {
            TrendTagManager.logger.LogTrace(Resource.Log_TagManager_ClearTargetKeysIn);
            if (this.trendTags.Count > 0)
            {
                TrendTagManager.logger.LogInfo(Resource.Log_TagManager_RegeneratingTagKeys);
            }

            foreach (var trendTag in this.trendTags.Values)
            {
                trendTag.TargetStatus = TagStatus.WaitingToBeCreated;
                trendTag.TargetKey = 0u;
            }

            TrendTagManager.logger.LogTrace(Resource.Log_TagManager_ClearTargetKeysOut);
        }

        public void StartOfPotentialTrendUpdates()
        {
            foreach (var trendTag in this.trendTags.Values)
            {
                trendTag.FlushRequired = false;
            }
        }

        public void ProcessTrendUpdates()
        {
            // Runs first so that tags removed from the store are not written back in the same
            // pass.
            this.TidyUpDeletedTags();

            // Materialized so the store receives a fixed snapshot of the flagged records.
            var trendTagsToUpdate = this.trendTags.Values.Where(t => t.FlushRequired).Select(t => t.PersistedTag).ToArray();
            if (trendTagsToUpdate.Any())
            {
                TrendTagManager.logger.LogTrace(
                    Resource.Log_TagManager_SendingTagToBackingStore, 
                    trendTagsToUpdate.Length, 
                    trendTagsToUpdate.Length == 1 ? Resource.Log_TagLowerSingular : Resource.Log_TagLowerPlural);
                this.tagStore.UpdateTrendTags(trendTagsToUpdate);
            }
        }

        /// <summary>
        /// Copies each differing field onto the stored tag while comparing, so the stored tag is
        /// updated whether or not the caller acts on the result. Double.Equals treats NaN as equal
        /// to NaN, so an unchanged NaN scale does not count as a change.
        /// </summary>
        private static bool TagFieldsChanged(ITrendTag updatedTag, CollectorTrendTag storedTag)
        {
            var hasChanged = false;
            if (updatedTag.DataType != storedTag.DataType)
            {
                storedTag.DataType = updatedTag.DataType;
                hasChanged = true;
            }

            if (updatedTag.Description != storedTag.Description)
            {
                storedTag.Description = updatedTag.Description;
                hasChanged = true;
            }

            if (updatedTag.EngineeringUnits != storedTag.EngineeringUnits)
            {
                storedTag.EngineeringUnits = updatedTag.EngineeringUnits;
                hasChanged = true;
            }

            if (!updatedTag.EngineeringZeroScale.Equals(storedTag.EngineeringZeroScale))
            {
                storedTag.EngineeringZeroScale = updatedTag.EngineeringZeroScale;
                hasChanged = true;
            }

            if (!updatedTag.EngineeringFullScale.Equals(storedTag.EngineeringFullScale))
            {
                storedTag.EngineeringFullScale = updatedTag.EngineeringFullScale;
                hasChanged = true;
            }

            return hasChanged;
        }

        private void AddOrUpdateTrendTag(ITrendTag tag)
        {
            CollectorTrendTag updatedTag;
            if (!this.trendTags.TryGetValue(tag.SourceName, out updatedTag))
            {
                // Both sample times start at MinValue for a record the store creates; the new
                // wrapper already has ReadyForDeletion false.
                var persistedTag = this.tagStore.FindOrCreateTrendTag(tag.SourceName, tag.Tag, tag.Cluster, DateTimeOffset.MinValue, DateTimeOffset.MinValue);
                updatedTag = new CollectorTrendTag(tag, persistedTag);
                this.trendTags.Add(tag.SourceName, updatedTag);
            }
            else
            {
                // The tag is still present, so it must not be deleted
                updatedTag.ReadyForDeletion = false;

                // Update the details always, no matter if the tag is changed.
                if (TrendTagManager.TagFieldsChanged(tag, updatedTag))
                {
                    TrendTagManager.logger.LogInfo(Resource.Log_TagManager_TagChangeDetected, tag.SourceName);
                    // Only tags that hold a key drop it and move to PendingUpdate; tags in any
                    // other status keep their current status.
                    if (updatedTag.TargetStatus == TagStatus.ValidKey || updatedTag.TargetStatus == TagStatus.DataSent)
                    {
                        updatedTag.TargetStatus = TagStatus.PendingUpdate;
                        updatedTag.TargetKey = 0u;
                    }
                }
            }
        }

        private void TidyUpDeletedTags()
        {
            // Copied to an array because removing entries while enumerating the dictionary would
            // throw.
            var deletedTags = this.trendTags.Values.Where(t => t.TargetStatus == TagStatus.SuccessfullyDeleted).ToArray();
            foreach (var deletedTag in deletedTags)
            {
                // The entry is removed by its source name key, and the record is removed from the
                // store by its Id.
                this.trendTags.Remove(deletedTag.SourceName);
                this.tagStore.RemoveTrendTag(deletedTag.Id);
            }
        }
    }
}
