/*
 * Gathers the name strings that label alarm event properties, grouped as alarm state, source
 * location, provider details and eight custom filters. Each member is a const, so its value is
 * copied into every assembly that uses it when that assembly is compiled, and changing a string
 * means rebuilding those assemblies too.
 */
namespace JaldeMex.HistorianConnector
{
    public static class EventPropertiesName
    {
        public const string              IsAlarm = "IsAlarm";
        public const string              Comment = "Comment";
        public const string             Priority = "Priority";
        /// <summary>
        /// The member name and the stored string differ: code uses UtcOffsetInMin, but the property
        /// is written as EventTimeUTCOffsetMins, so match stored data by the value and not the
        /// member name.
        /// </summary>
        public const string         UtcOffsetInMin = "EventTimeUTCOffsetMins";
        public const string              AlarmId = "Alarm_ID";
        public const string       AlarmCondition = "Alarm_Condition";
        public const string         AlarmInAlarm = "Alarm_InAlarm";
        public const string             AlarmState = "Alarm_State";
        public const string  AlarmOriginationTime = "Alarm_OriginationTime";
        public const string        AlarmIsSilenced = "Alarm_IsSilenced";
        public const string          AlarmIsShelved = "Alarm_IsShelved";
        /// <summary>
        /// Both duration keys end in Ms in their values, naming milliseconds, while the member
        /// names leave that suffix out.
        /// </summary>
        public const string AlarmUnacknowledgedDuration = "Alarm_UnAckDurationMs";
        public const string           AlarmDuration = "Alarm_DurationMs";
        public const string        AlarmAcknowledged = "Alarm_Acknowledged";
        public const string  SourceArea = "Source_Area";
        public const string SourceHierarchicalObject = "Source_HierarchicalObject";
        public const string SourceHierarchicalArea = "Source_HierarchicalArea";
        public const string SourceObject = "Source_Object";
        public const string SourceProcessVariable = "Source_ProcessVariable";
        public const string SourceConditionVariable = "Source_ConditionVariable";
        public const string ProviderInstanceName = "Provider_InstanceName";
        public const string ProviderSystem = "Provider_System";
        public const string ProviderSystemVersion = "Provider_SystemVersion";
        public const string ProviderNodeName = "Provider_NodeName";
        public const string ProviderApplicationName = "Provider_ApplicationName";
        /// <summary>
        /// CustomFilter1 to CustomFilter8 use the same text for the member name and the value.
        /// </summary>
        public const string CustomFilter1 = "CustomFilter1";
        public const string CustomFilter2 = "CustomFilter2";
        public const string CustomFilter3 = "CustomFilter3";
        public const string CustomFilter4 = "CustomFilter4";
        public const string CustomFilter5 = "CustomFilter5";
        public const string CustomFilter6 = "CustomFilter6";
        public const string CustomFilter7 = "CustomFilter7";
        public const string CustomFilter8 = "CustomFilter8";
    }
}
