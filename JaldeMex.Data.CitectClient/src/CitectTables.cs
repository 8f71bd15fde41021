namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Names passed as table names to the read and find methods.
    /// </summary>
    public static class CitectTables
    {
        // These are special
        // Cluster, AlarmSummary and Alarm are available through WinLink / FIND RDB, but not through SQL
        // Tag and trend are available through BOTH, but this list is not a real handle, its an in-proc managed list of tags

        public const string Cluster = "Cluster";
        /// <summary>
        /// Cluster, AlarmSummary and Alarm are read through FIND only and cannot be queried by SQL.
        /// </summary>
        public const string AlarmSummary = "AlarmSummary";
        public const string Alarm = "Alarm";
        /// <summary>
        /// Tag and Trend can be read both ways, but the Tag list is a managed in-process list
        /// rather than a native handle.
        /// </summary>
        public const string Tag = "Tag";
        public const string Trend = "Trend";

        // These alarm table names can be used with SQL:SELECT * FROM _table_name
        public const string DigitalAlarms = "DigAlm";
        /// <summary>
        /// The alarm tables below can be queried by SQL with SELECT * FROM followed by the name.
        /// </summary>
        public const string AnalogAlarms = "AnaAlm";
        public const string AdvancedAlarms = "AdvAlm";
        public const string HighResolutionAlarms = "HResAlm";
        public const string MultiStateDigitalAlarms = "ArgDigAlm";
        public const string ArgyleAnalogAlarms = "ArgAnaAlm";
        public const string TimeStampedDigitalAlarms = "TsDigAlm";
        public const string TimeStampedAnalogAlarms = "TsAnaAlm";
    }
}
