using System.IO;
using System.Runtime.Serialization;

using JaldeMex;
using JaldeMex.Contracts;

namespace JaldeMex.HistorianConnector.Contracts
{
    /// <summary>
    /// The contract name and namespace form the persisted XML identity, so renaming either makes
    /// stored settings unreadable.
    /// </summary>
    [DataContract(Name = "ConnectorSetting", Namespace = SerializationContracts.Namespace)]
    public sealed class ConnectorSetting : ISetting
    {
        /// <summary>
        /// Raise this when the contract changes, and add the upgrade step to OnDeserialized.
        /// </summary>
        private const uint CurrentSchemaVersion = 1;

        /// <summary>
        /// DataContractSerializer does not run this constructor, so a deserialized instance keeps
        /// the version read from XML, or 0 when the element is absent.
        /// </summary>
        public ConnectorSetting()
        {
            this.SchemaVersion = CurrentSchemaVersion;
        }

        /// <summary>
        ///     The update interval between consecutive reads, in minutes.
        /// </summary>
        [DataMember(Name = "UpdateIntervalInMinutes", IsRequired = false, Order = 201)]
        public int UpdateIntervalInMinute { get; set; }

        /// <summary>
        ///     The amount of time to proceed backwards on connector startup, in hours.
        /// </summary>
        [DataMember(Name = "InitialBackfillPeriodInHour", IsRequired = false, Order = 202)]
        public int InitialBackfillPeriodInHour { get; set; }

        /// <summary>
        ///     The maximum amount of time that can be read in a single read trend activity, in minutes.
        /// </summary>
        [DataMember(Name = "SingleTrendRequestLimitInMinute", IsRequired = false, Order = 203)]
        public int SingleTrendRequestLimitInMinute { get; set; }

        /// <summary>
        ///     The time to wait on element retrieval, in seconds.
        /// </summary>
        [DataMember(Name = "TrendRequestTimeoutInSecond", IsRequired = false, Order = 204)]
        public int TrendRequestTimeoutInSecond { get; set; }

        /// <summary>
        ///     Cluster selection for data acquire
        /// </summary>
        [DataMember(Name = "ClusterSelection", IsRequired = false, Order = 205)]
        public string ClusterSelection { get; set; }

        /// <summary>
        /// Order values skip 206; element order in stored XML follows these numbers, so do not
        /// renumber existing members.
        /// </summary>
        [DataMember(Name = "LogFolderPath", IsRequired = false, Order = 207)]
        public string LogFolderPath { get; set; }

        [DataMember(Name = "DataFolderPath", IsRequired = false, Order = 208)]
        public string DataFolderPath { get; set; }

        [DataMember(Name = "DataDriveFreeDiskInMb", IsRequired = false, Order = 209)]
        public int DataDriveFreeDiskInMb { get; set; }

        /// <summary>
        ///     The source of tag data to read.
        /// </summary>
        [DataMember(Name = "InputSource", IsRequired = false, Order = 210)]
        public InputSource InputSource { get; set; }

        /// <summary>
        ///     Gets the schema version of current serialized setting.
        /// </summary>
        [DataMember(Name = "SchemaVersion", IsRequired = false, Order = 211)]
        public uint SchemaVersion { get; private set; }

        /// <summary>
        /// Interval for event reads, set apart from UpdateIntervalInMinute so alarm events and
        /// trends can be polled at different rates.
        /// </summary>
        [DataMember(Name = "UpdateEventIntervalInMinute", IsRequired = false, Order = 212)]
        public int UpdateEventIntervalInMinute { get; set; }

        /// <summary>
        /// Defaults: 10 minute updates, 24 hour backfill (144 updates' worth at that rate), 360
        /// minute trend chunks, 5 second timeouts and 1024 MB free-disk floor.
        /// </summary>
        public static ConnectorSetting CreateDefault()
        {
            return new ConnectorSetting
                   {
                       SchemaVersion = CurrentSchemaVersion,
                       UpdateIntervalInMinute = 10,
                       InitialBackfillPeriodInHour = 24,
                       SingleTrendRequestLimitInMinute = 360,
                       TrendRequestTimeoutInSecond = 5,
                       ClusterSelection = string.Empty,
                       LogFolderPath = Path.Combine(Paths.RootFolder, FolderNames.Log),
                       DataFolderPath = Path.Combine(Paths.RootFolder, FolderNames.Data),
                       DataDriveFreeDiskInMb = 1024,
                       InputSource = InputSource.Trend,
                       UpdateEventIntervalInMinute = 10
                   };
        }

        /// <summary>
        /// Runs after every member is read, so a stored version lower than the current one can be
        /// brought up to date here.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext streamingContext)
        {
            // A file without a SchemaVersion element reads as 0 and lands here.
            if (this.SchemaVersion < CurrentSchemaVersion)
            {
                // upgrade source to latest version...
                this.SchemaVersion = CurrentSchemaVersion;
            }
        }
    }
}
