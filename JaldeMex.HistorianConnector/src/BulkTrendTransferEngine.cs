namespace JaldeMex.HistorianConnector
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Timers;
    using System.Xml.XPath;
    using System.Xml.Serialization;

    using Collections.Generic;
    using Diagnostics;
    using Properties;

    /// <summary>
    /// Transfers trend tags between the source and target historians.
    /// </summary>
    public sealed class BulkTrendTransferEngine : TrendTransferEngineBase
    {
        /// <summary>
        /// The start time to transfer data from.
        /// </summary>
        private DateTimeOffset startDateTime;

        /// <summary>
        /// The end time to transfer data to.
        /// </summary>
        private DateTimeOffset endDateTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="BulkTrendTransferEngine" /> class.
        /// </summary>
        /// <param name="configuration">The configuration for Connector.</param>
        /// <param name="tagManager">The tag manager that contains the <see cref="IEnumerable{ITrendTag}">ITrendTags</see> for Connector.</param>
        /// <param name="writer">The <see cref="ITrendWriter" /> to use when writing data to historian.</param>
        /// <param name="reader">The <see cref="ITrendReader" /> to use when reading data from historian.</param>
        /// <param name="startDateTime">The start time to transfer historical data from.</param>
        /// <param name="endDateTime">The end time to transfer historical data to.</param>
        public BulkTrendTransferEngine(IConnectorConfiguration configuration, ITagManager tagManager, ITrendWriter writer, ITrendReader reader, DateTimeOffset startDateTime, DateTimeOffset endDateTime)
            : base(configuration, tagManager, writer, reader, LogManager.GetLogger("vjcHist.BulkTrendTransfer"))
        {
            this.startDateTime = startDateTime;
            this.endDateTime = endDateTime;
        }

        /// <summary>
        /// Main state machine for bulk trend transfer
        /// </summary>
        protected override void ExecuteStateMachine()
        {
            // Each call runs one step; a step moves to the next state only on success, so a step
            // that fails or finds a connection closed is simply run again on the next call.
            switch (State)
            {
                case TransferState.OpeningConnections:
                    {
                        OpenConnections();
                        break;
                    }

                case TransferState.ReadingTrendTags:
                    {
                        ReadTrendTags();
                        break;
                    }

                case TransferState.AddingOrUpdatingHistorianTags:
                    {
                        AddOrUpdateHistorianTags();
                        break;
                    }

                case TransferState.ReadingOldestTagTimes:
                    {
                        ReadOldestTagTimes();
                        break;
                    }

                case TransferState.TransferringTrendData:
                    {
                        TransferTrendData();
                        break;
                    }

                case TransferState.Initializing:
                default:
                    {
                        // Initializing and any unrecognised state both restart the sequence at
                        // opening the connections.
                        UpdateTransferState(TransferState.OpeningConnections);
                        break;
                    }
            }
        }

        /// <summary>
        /// Recalculates the back fill status based on last sample date time and current time.
        /// </summary>
        protected override void RecalculateBackfillStatus()
        {
            // do nothing since we don't need this data
        }

        /// <summary>
        /// Reads the trend tags from historian.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Everything else wrapped up in Historial SDK")]
        private void ReadTrendTags()
        {
            this.Logger.LogTrace(Resource.Log_TrendEngine_ReadTagsIn);

            // The state is left unchanged, so tag reading is retried on the next cycle once the
            // reader is open.
            if (this.ReaderState != ConnectionState.Open)
            {
                this.Logger.LogTrace(Resource.Log_TrendEngine_ReadTagsOutNotOpen);
                return;
            }

            this.Logger.LogInfo(Resource.Log_TrendEngine_ReadingTags);
            try
            {
                var tags = this.Reader.ReadTags();
                // A null result keeps the state, so the read is attempted again rather than moving
                // on with no tags.
                if (tags != null)
                {
                    this.Logger.LogInfo(Resource.Log_TrendEngine_FoundTags, tags.Count);
                    // Tags must be registered with the tag manager before any target status can be
                    // tracked for them.
                    this.TagManager.AddOrUpdateTrendTags(tags);
                    this.UpdateTransferState(TransferState.AddingOrUpdatingHistorianTags);
                }
                else
                {
                    this.Logger.LogWarning(Resource.Log_TrendEngine_ReadTagsReturnedNull);
                }
            }
            catch (Exception e)
            {
                this.Logger.LogException(e, Resource.Exception_TrendEngine_ErrorReadingTags);
            }

            this.Logger.LogTrace(Resource.Log_TrendEngine_ReadTagsOut);
        }

        /// <summary>
        /// Adds the trend tags to the historian or updates their existing status.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Call to external library")]
        private void AddOrUpdateHistorianTags()
        {
            this.Logger.LogTrace(Resource.Log_TrendEngine_AddHistorianTagsIn);

            if (this.WriterState != ConnectionState.Open)
            {
                this.Logger.LogTrace(Resource.Log_TrendEngine_AddHistorianTagsOutNoConnection);
                return;
            }

            // Unknown, NoMatch and TagAlreadyExists all still need a create or update call;
            // TagAlreadyExists is passed on as the update flag below.
            var tagsPendingAction = this.TagManager.TrendTags.Where(t => t.TargetStatus == TagStatus.Unknown || t.TargetStatus == TagStatus.NoMatch || t.TargetStatus == TagStatus.TagAlreadyExists).ToArray();
            // A true result means a stop was requested, so the remaining checks are skipped.
            if (tagsPendingAction.Length > 0 && this.CreateHistorianTags(tagsPendingAction))
            {
                this.Logger.LogTrace(Resource.Log_TrendEngine_AddHistorianTagsOutShutdown);
                return;
            }

            // Queried again because the creation pass above may have just moved tags into Pending.
            var tagsPendingStatus = this.TagManager.TrendTags.Where(t => t.TargetStatus == TagStatus.Pending).ToArray();
            if (tagsPendingStatus.Length > 0 && this.CheckStatusOfHistorianTags(tagsPendingStatus))
            {
                this.Logger.LogTrace(Resource.Log_TrendEngine_AddHistorianTagsOutShutdown);
                return;
            }

            // The transfer waits until every tag has settled as Ready, NoLicense or Error; until
            // then this state repeats and a status summary is logged each pass.
            if (this.TransferCanBegin())
            {
                this.UpdateTransferState(TransferState.ReadingOldestTagTimes);
            }
            else
            {
                this.WriteTagStatusSummary();
            }

            this.Logger.LogTrace(Resource.Log_TrendEngine_AddHistorianTagsOut);
        }

        /// <summary>
        /// Creates all the tags in the historian and monitors their status until completion.
        /// </summary>
        /// <returns><c>true</c> if the transfer engine is shutting down, <c>false</c> when the creation is complete for all tags.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Call to external module")]
        private bool CreateHistorianTags(IConnectorTrendTag[] tagsToProcess)
        {
            this.Logger.LogInfo(Resource.Log_TrendEngine_FoundTagsToConfigure, tagsToProcess.Length);

            foreach (var tag in tagsToProcess)
            {
                try
                {
                    uint tagKey;
                    // A tag whose call throws keeps its old status and is picked up again on the
                    // next pass.
                    var historianTagStatus = this.Writer.AddOrUpdateTag(tag, tag.TargetStatus == TagStatus.TagAlreadyExists, out tagKey);
                    this.TagManager.UpdateTrendTagStatus(tag, historianTagStatus, tagKey);
                }
                catch (Exception e)
                {
                    this.Logger.LogException(e, Resource.Exception_TrendEngine_ErrorWhileCreatingTag, tag.TargetName);
                }

                // The stop signal is checked after each tag, so at most one tag is in progress
                // when shutting down.
                if (this.StopSignal.IsSet)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the status of historian tags that are in transition.
        /// </summary>
        /// <returns><c>true</c> if the transfer engine is shutting down, <c>false</c> when the status is resolved for all tags.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Call to external module")]
        private bool CheckStatusOfHistorianTags(IConnectorTrendTag[] pendingTags)
        {
            this.Logger.LogInfo(Resource.Log_TrendEngine_FoundPendingTags, pendingTags.Length);

            foreach (var tag in pendingTags)
            {
                this.Logger.LogTrace(Resource.Log_TrendEngine_CheckingTagStatus, tag.TargetName);
                try
                {
                    uint tagKey;
                    // Pending tags are polled one at a time; an exception leaves the tag Pending
                    // for the next pass.
                    TagStatus historianTagStatus = this.Writer.GetTagStatus(tag, out tagKey);
                    this.TagManager.UpdateTrendTagStatus(tag, historianTagStatus, tagKey);
                }
                catch (Exception e)
                {
                    this.Logger.LogException(e, Resource.Exception_TrendEngine_ErrorWhileCheckingTagStatus, tag.TargetName);
                }

                if (this.StopSignal.IsSet)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads in the oldest time for the tags, so they start transferring at their last sample.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Everything else wrapped up in Historial SDK")]
        private void ReadOldestTagTimes()
        {
            this.Logger.LogTrace(Resource.Log_TrendEngine_ReadOldestTimesIn);

            if (this.ReaderState != ConnectionState.Open)
            {
                this.Logger.LogTrace(Resource.Log_TrendEngine_ReadOldestTimesOutNoConnection);
                return;
            }

            // MinValue marks a Ready tag that has no start time assigned yet.
            var emptyTagsPendingWrite = this.TagsReadyForWriting().Where(t => t.OldestSampleTime == DateTimeOffset.MinValue).ToArray();
            this.Logger.LogInfo(Resource.Log_TrendEngine_ReadOldestTime, emptyTagsPendingWrite.Length);

            // With nothing left to initialise, the state moves straight on to data transfer.
            if (emptyTagsPendingWrite.Length < 1)
            {
                this.Logger.LogTrace(Resource.Log_TrendEngine_ReadOldestTimesOutAllTagsDone);
                this.UpdateTransferState(TransferState.TransferringTrendData);
                return;
            }

            foreach (var tag in emptyTagsPendingWrite)
            {
                try
                {
                    // Every tag starts at the configured range start rather than at a time read
                    // from the source.
                    var time = this.startDateTime;

                    this.Logger.LogInfo(Resource.Log_TrendEngine_OldestTimeForTagUpdated, tag.SourceName, time);
                    this.TagManager.UpdateTrendTagStartTime(tag, time, false, true);
                }
                catch (Exception e)
                {
                    this.Logger.LogException(e, Resource.Exception_TrendEngine_ErrorWhileReadingOldestTime, tag.SourceName);
                }

                if (this.StopSignal.IsSet)
                {
                    this.Logger.LogTrace(Resource.Log_TrendEngine_ReadOldestTimesOutShutdown);
                    return;
                }
            }
            this.RecalculateBackfillStatus();

            // Checked again because a tag whose update threw still holds MinValue, which keeps
            // this state for another pass.
            if (this.TagsReadyForWriting().All(t => t.OldestSampleTime != DateTimeOffset.MinValue))
            {
                this.UpdateTransferState(TransferState.TransferringTrendData);
            }

            this.Logger.LogTrace(Resource.Log_TrendEngine_ReadOldestTimesOut);
        }

        /// <summary>
        /// Transfers the trend data between all historian tags.
        /// <remarks>This method stops transferring when the all caught up or if there is an error with the writer.</remarks>
        /// </summary>
        private void TransferTrendData()
        {
            this.Logger.LogTrace(Resource.Log_TrendEngine_DataTransferIn);

            if (this.Writer.State != ConnectionState.Open)
            {
                this.Logger.LogTrace(Resource.Log_TrendEngine_DataTransferOutNoWriter);
                return;
            }

            if (this.Reader.State != ConnectionState.Open)
            {
                this.Logger.LogTrace(Resource.Log_TrendEngine_DataTransferOutNoReader);
                return;
            }

            if (!this.TransferCanBegin())
            {
                this.Logger.LogInfo(Resource.Log_TrendEngine_DataTransferOutNoHistorianTags);
                return;
            }

            // The tag furthest behind decides where the first window starts.
            var tagToTransfer = this.TagsReadyForWriting().OrderBy(t => t.LastSampleTime).FirstOrDefault();
            if (tagToTransfer == null)
            {
                this.Logger.LogTrace(Resource.Log_TrendEngine_DataTransferOutNoTags);
                return;
            }

            long totalSamplesWritten = 0;
            var startTime = tagToTransfer.LastSampleTime;
            // Windows are walked forward until some samples are written, so each call moves at
            // most one productive window.
            while (totalSamplesWritten == 0)
            {
                var blockStartTime = this.Writer.CalculateWindowBlockStartTime(startTime);
                // The window end is the writer's aligned block start plus its block span.
                var windowEndTime = blockStartTime.Add(this.Writer.WriteBlockTimeSpan);

                // Tags already at or past the window end are left out; the rest catch up to the
                // same boundary.
                var tagsToProcess = this.TagsReadyForWriting().Where(t => t.LastSampleTime < windowEndTime).ToArray();

                if (tagsToProcess.Length > 0)
                {
                    this.Logger.LogInfo(Resource.Log_TrendEngine_DataTransferTransferring, tagsToProcess.Length, blockStartTime, windowEndTime);
                }

                foreach (var tag in tagsToProcess)
                {
                    bool hasWriteBackoff;

                    // Clamped so nothing past the range end is requested; e.g. a window ending at
                    // 12:00 with a range end of 11:30 reads only up to 11:30.
                    var windowEndTimeActual = windowEndTime > this.endDateTime ? this.endDateTime : windowEndTime;

                    totalSamplesWritten += this.TransferTrendData(tag, windowEndTimeActual, out hasWriteBackoff);

                    // On write backoff the call ends at once; the remaining tags wait for the next
                    // cycle.
                    if (hasWriteBackoff)
                    {
                        this.Logger.LogInfo(Resource.Log_TrendEngine_DataTransferWriteBackoff);
                        this.Logger.LogTrace(Resource.Log_TrendEngine_DataTransferOutWriteError);
                        return;
                    }

                    if (this.StopSignal.IsSet)
                    {
                        this.Logger.LogTrace(Resource.Log_TrendEngine_DataTransferOutShutdown);
                        return;
                    }
                }

                if (totalSamplesWritten == 0)
                {
                    // An empty window that already lies past the range end means every tag is up
                    // to date.
                    if (windowEndTime > this.endDateTime)
                    {
                        this.Logger.LogTrace(Resource.Log_TrendEngine_DataTransferOutUpToDate);
                        return;
                    }

                    // An empty window is skipped by starting the next one at its end.
                    startTime = windowEndTime;
                }
                else
                {
                    this.Logger.LogInfo(Resource.Log_TrendEngine_SamplesWritten, totalSamplesWritten);
                }
            }

            this.RecalculateBackfillStatus();
            this.Logger.LogTrace(Resource.Log_TrendEngine_DataTransferOut);
        }

        /// <summary>
        /// Transfers the trend data between the source tag and destination tag.
        /// <remarks>This method stops transferring when it reaches the last stamp to transfer or if there is an error with the writer.</remarks>
        /// </summary>
        /// <param name="tag">The trend tag to work with.</param>
        /// <param name="windowEndTime">The end time for this transfer window.</param>
        /// <param name="writeError">set to <c>true</c> if there was a write error, <c>false</c> otherwise. Do not try scheduling this tag for immediate write if there was a write error.</param>
        /// <returns>The number of samples written.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Call to external library")]
        private long TransferTrendData(IConnectorTrendTag tag, DateTimeOffset windowEndTime, out bool writeError)
        {
            long totalSamplesWritten = 0;
            this.Logger.LogTrace(Resource.Log_TrendEngine_DataTransferSourceDestination, tag.SourceName, tag.TargetName);

            var readStartTime = tag.LastSampleTime;
            // The tag has already reached this window's end, so nothing is read.
            if (readStartTime.Ticks >= windowEndTime.Ticks)
            {
                writeError = false;
                return 0;
            }

            var needToReadMoreData = true; // default for while loop
            writeError = false;
            while (needToReadMoreData)
            {
                TrendReadResult readResult = null;
                try
                {
                    // An exception leaves the result null, which ends this tag's transfer with the
                    // count written so far.
                    readResult = this.Reader.ReadData(tag, readStartTime, windowEndTime);
                }
                catch (Exception e)
                {
                    this.Logger.LogException(e, Resource.Exception_TrendEngine_ErrorReadingData, tag.SourceName);
                }

                if (readResult == null || readResult.Samples == null)
                {
                    this.Logger.LogTrace(Resource.Log_TrendEngine_DataTransferErrorResponse, tag.SourceName);
                    return totalSamplesWritten;
                }

                // Null samples are dropped before writing and before counting.
                var samples = readResult.Samples.Where(s => s != null).ToReadOnlyCollection();

                if (samples.Count > 0)
                {
                    try
                    {
                        if (this.Writer.WriteBulkSamples(tag, samples))
                        {
                            needToReadMoreData = readResult.MoreDataInRequestRange;
                            totalSamplesWritten += samples.Count;

                            if (needToReadMoreData)
                            {
                                var lastSampleOrderedByTimestamp = samples.OrderBy(a => a.Timestamp).Last();
                                // One tick is added so the next read excludes the sample just
                                // written; e.g. a last stamp of 10:00:00.0000000 gives a next
                                // start of 10:00:00.0000001.
                                var lastSampleTime = lastSampleOrderedByTimestamp.Timestamp.AddTicks(1);

                                readStartTime = lastSampleTime;

                                // The stored start time advances after every successful block, so
                                // a restart resumes after the last written sample.
                                this.TagManager.UpdateTrendTagStartTime(tag, lastSampleTime, true, false);
                            }
                            else
                            {
                                // The source reported no more data in range, so the tag is moved
                                // to the window end.
                                this.TagManager.UpdateTrendTagStartTime(tag, windowEndTime, true, false);
                            }
                        }
                        else
                        {
                            this.Logger.LogInfo(Resource.Log_TrendEngine_DataTransferRetry, tag.TargetName);
                            // A refused write stops this tag and is reported to the caller as a
                            // backoff.
                            needToReadMoreData = false;
                            writeError = true;
                        }
                    }
                    catch (Exception e)
                    {
                        this.Logger.LogException(e, Resource.Exception_TrendEngine_ErrorWritingData, tag.TargetName);
                        // A failed write is reported as a backoff too, so the block is not
                        // reread at once.
                        needToReadMoreData = false;
                        writeError = true;
                    }
                }
                else
                {
                    // If no samples were read, move the start time of the tag to the end of the window once it is in the past.
                    if (windowEndTime < DateTimeOffset.UtcNow)
                    {
                        this.TagManager.UpdateTrendTagStartTime(tag, windowEndTime, false, false);
                    }

                    needToReadMoreData = false;
                }
            }

            return totalSamplesWritten;
        }

        /// <summary>
        /// Writes a summary of all the tag status to the log.
        /// </summary>
        private void WriteTagStatusSummary()
        {
            // Summarize the overall status of tag creation for running bulk transfers
            int num_Unknown = 0;
            int num_Pending = 0;
            int num_Ready = 0;
            int num_NoMatch = 0;
            int num_TagAlreadyExists = 0;
            int num_NoLicense = 0;
            int num_Error = 0;
            foreach (var tag in this.TagManager.TrendTags)
            {
                // Statuses not listed here are not counted in the summary.
                switch (tag.TargetStatus)
                {
                    case TagStatus.Unknown:
                        {
                            num_Unknown++;
                            break;
                        }

                    case TagStatus.Pending:
                        {
                            num_Pending++;
                            break;
                        }

                    case TagStatus.Ready:
                        {
                            num_Ready++;
                            break;
                        }

                    case TagStatus.NoMatch:
                        {
                            num_NoMatch++;
                            break;
                        }

                    case TagStatus.TagAlreadyExists:
                        {
                            num_TagAlreadyExists++;
                            break;
                        }

                    case TagStatus.NoLicense:
                        {
                            num_NoLicense++;
                            break;
                        }

                    case TagStatus.Error:
                        {
                            num_Error++;
                            break;
                        }
                }
            }

            this.Logger.LogInfo(Resource.Log_TrendEngine_AddOrUpdateSummary, num_Unknown, num_Pending, num_Ready, num_NoMatch, num_TagAlreadyExists, num_NoLicense, num_Error);
        }

        /// <summary>
        /// Returns the tags that are ready to be written to the historian.
        /// </summary>
        /// <returns>An enumerable collection of <see cref="IConnectorTrendTag" />.</returns>
        private IEnumerable<IConnectorTrendTag> TagsReadyForWriting()
        {
            // Evaluated lazily, so each enumeration reflects the tag statuses as they are at that
            // moment.
            return this.TagManager.TrendTags.Where(t => t.TargetStatus == TagStatus.Ready);
        }

        /// <summary>
        /// Determines if the transfers can begin.
        /// </summary>
        /// <returns><c>true</c> if all tags are in a Ready/NoLicense/Error state, otherwise <c>false</c>.</returns>
        private bool TransferCanBegin()
        {
            // With no tags at all this returns true, so the transfer may begin with nothing to do.
            return this.TagManager.TrendTags.All(
                t => t.TargetStatus == TagStatus.Ready ||
                     t.TargetStatus == TagStatus.NoLicense ||
                     t.TargetStatus == TagStatus.Error);
        }
    }
}
