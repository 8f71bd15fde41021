namespace JaldeMex.HistorianConnector
{
    /// <summary>
    /// The state of the TransferEngine
    /// </summary>
    public enum TransferState
    {
        /// <summary>
        /// The transfer engine has not been initialized and is not ready to run
        /// </summary>
        Uninitialized,

        /// <summary>
        /// The transfer engine is opening connections to the source and target
        /// </summary>
        OpeningConnection,

        /// <summary>
        /// The transfer engine is determining which tags actually contain history
        /// </summary>
        FindingTagsToTransfer,

        /// <summary>
        /// The transfer engine is finding alarm tags and their properties from the source system
        /// </summary>
        FindingAlarmTags,

        /// <summary>
        /// The transfer engine is creating tags on the target archive
        /// </summary>
        CreatingTags,

        /// <summary>
        /// The transfer engine is determining which historical data samples will be transferred
        /// </summary>
        CalculatingBackfillTimes,

        /// <summary>
        /// The transfer engine is transferring historical data samples from the source to the target
        /// </summary>
        TransferringData,

        /// <summary>
        /// The transfer engine is transferring alarm and event samples from the source to the target
        /// </summary>
        TransferringAlarms,

        /// <summary>
        /// The transfer engine is doe transferring data samples all of the tags it manages
        /// </summary>
        Complete,
        // The names the engines use; names that share a value are the same step.
        NotRunning = Uninitialized, Initializing = Uninitialized, NotStarted = Uninitialized, Stopped = Uninitialized,
        VerifyConnections = OpeningConnection, OpeningConnections = OpeningConnection, NotConnected = OpeningConnection, FindingSources = OpeningConnection,
        VerifyTags = FindingTagsToTransfer, ReadingTrendTags = FindingTagsToTransfer,
        Connected = FindingAlarmTags, ReadingTags = FindingAlarmTags,
        CachePreviousTagValuesOrWait = CreatingTags, AddingHistorianTags = CreatingTags, AddingOrUpdatingHistorianTags = CreatingTags,
        OldestTags = CalculatingBackfillTimes, ReadingOldestTagTimes = CalculatingBackfillTimes,
        BuildOutputPoints = TransferringData, TransferringTrendData = TransferringData,
        ReadyForBackfill = TransferringAlarms, TransferringEvents = TransferringAlarms,
    }
}
