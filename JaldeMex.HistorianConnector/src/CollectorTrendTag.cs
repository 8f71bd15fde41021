/*
 * Wraps a persisted trend tag record with the working state the collector keeps for it. Id, names,
 * sample times and the retrieved flag are read straight from the persisted record, and writes to
 * LastSampleTime and OldestSampleTime go to that record too. Target name, key, status, data type,
 * description and scaling are copied from the source tag and held only here. FlushRequired and
 * ReadyForDeletion are flags that TrendTagManager sets and clears during its add, update and flush
 * passes.
 */
namespace JaldeMex.HistorianConnector
{
    using System;

    public class CollectorTrendTag : IConnectorTrendTag
    {
        internal CollectorTrendTag(ITrendTag tag, IPersistedTrendTag persistedTag)
        {
            ThrowHelper.ThrowIfArgumentNull(tag, "tag");
            ThrowHelper.ThrowIfArgumentNull(persistedTag, "persistedTag");

            this.PersistedTag = persistedTag;
            this.TargetName = tag.TargetName;
            // A new wrapper has key 0 and WaitingToBeCreated status until UpdateTrendTagStatus
            // supplies a real key.
            this.TargetKey = 0u;
            this.TargetStatus = TagStatus.WaitingToBeCreated;
            this.DataType = tag.DataType;
            this.Description = tag.Description;
            this.EngineeringUnits = tag.EngineeringUnits;
            this.EngineeringZeroScale = tag.EngineeringZeroScale;
            this.EngineeringFullScale = tag.EngineeringFullScale;
            this.ReadyForDeletion = false;
            // Starts true so a new tag's record is flushed on the next ProcessTrendUpdates, unless
            // StartOfPotentialTrendUpdates clears it first.
            this.FlushRequired = true;
        }

        public IPersistedTrendTag PersistedTag { get; private set; }

        public long Id
        {
            get { return this.PersistedTag.Id; }
        }

        public string Tag
        {
            get { return this.PersistedTag.Tag; }
        }

        public string Cluster
        {
            get { return this.PersistedTag.Cluster; }
        }

        public string SourceName
        {
            get { return this.PersistedTag.SourceName; }
        }

        public string TargetName { get; set; }

        public uint TargetKey { get; set; }

        public TagStatus TargetStatus { get; set; }

        public TagDataType DataType { get; set; }

        public string Description { get; set; }

        public string EngineeringUnits { get; set; }

        public double EngineeringZeroScale { get; set; }

        public double EngineeringFullScale { get; set; }

        public DateTimeOffset LastSampleTime
        {
            get { return this.PersistedTag.LastSampleTime; }
            set { this.PersistedTag.LastSampleTime = value; }
        }

        public DateTimeOffset OldestSampleTime
        {
            get { return this.PersistedTag.OldestSampleTime; }
            set { this.PersistedTag.OldestSampleTime = value; }
        }

        public bool FlushRequired { get; set; }

        public bool ReadyForDeletion { get; set; }

        /// <summary>
        /// Read-only here; TrendTagManager sets it on PersistedTag directly and then marks the
        /// wrapper for flushing.
        /// </summary>
        public bool SampleRetrieved
        {
            get { return this.PersistedTag.SampleRetrieved; }
        }
    }
}
