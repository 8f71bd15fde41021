namespace JaldeMex.HistorianConnector.Citect
{
    /// <summary>
    /// Persisted alarm definition; SourceName joins Cluster and Tag, so all three must be kept
    /// consistent when one changes.
    /// </summary>
    public interface IPersistedAlarmTag
    {
        /// <summary>
        /// The id of the persisted alarm tag.  
        /// This is only valid once saved, the store will create the id.
        /// </summary>
        long Id { get; }

        /// <summary>
        /// The source name - the full cluster:alarm reference.
        /// </summary>
        string SourceName { get; set; }

        /// <summary>
        /// The name of the alarm without cluster information.
        /// </summary>
        string Tag { get; set; }

        /// <summary>
        /// The cluster which this alarm belongs to.
        /// </summary>
        string Cluster { get; set; }

        /// <summary>
        /// Identifies the type of alarm.
        /// For example analog, device, boolean, state, digital events.
        /// </summary>
        string AlarmType { get; set; }

        /// <summary>
        /// Identifies the area name to which the alarm belongs this is user configurable, so is only an indicator.
        /// </summary>
        string Area { get; set; }

        /// <summary>
        /// Identifies the categories that the alarm is allocated. They are user configurable.
        /// </summary>
        int Category { get; set; }

        /// <summary>
        /// Identifies the item (process/tag) which generated the alarm.
        /// </summary>
        string Item { get; set; }

        /// <summary>
        /// The name of the alarm this is normally the same as tag.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// The Citect prioritizes alarms by severity. The greater the severity number the more important the alarm is. 
        /// Where priority 0 is lowest and 1000 is highest.
        /// </summary>
        int Priority { get; set; }

        /// <summary>
        /// The equipment associated with the alarm.
        /// </summary>
        string Equipment { get; set; }
    }
}
