using System;


namespace JaldeMex.HistorianConnector.Citect
{
    /// <summary>
    /// One stored state change of an alarm; SourceName ties it to the persisted alarm tag it
    /// belongs to.
    /// </summary>
    public interface IPersistedAlarmTransition
    {
        /// <summary>
        /// The id of the persisted alarm transition.  
        /// This is only valid once saved, the store will create the id.
        /// </summary>
        long Id { get; }

        /// <summary>
        /// The source name - the full cluster:alarm reference.
        /// </summary>
        string SourceName { get; set; }

        /// <summary>
        /// Indicates whether the alarm has been acknowledged.
        /// </summary>
        bool Acknowledged { get; set; }

        /// <summary>
        /// Uniquely identifies the alarm by a number or a name.
        /// </summary>
        string AlarmId { get; set; }

        /// <summary>
        /// Indicates whether the alarm has been cleared.
        /// </summary>
        bool Cleared { get; set; }

        /// <summary>
        /// The condition of the alarm.
        /// </summary>
        string Condition { get; set; }

        /// <summary>
        /// The date time offset minutes
        /// </summary>
        int DateTimeOffsetMinutes { get; set; }

        /// <summary>
        /// The sub condition of the alarm.
        /// </summary>
        string SubCondition { get; set; }

        /// <summary>
        /// The time that the transition occured.
        /// </summary>
        DateTimeOffset Time { get; set; }
    }
}
