using System;


namespace JaldeMex.HistorianConnector.Citect
{
    /// <summary>
    /// Last known state of one alarm, keyed by its source name, with the tag sequence time it was
    /// captured at.
    /// </summary>
    public interface IPersistedAlarmLastRecord
    {
        /// <summary>
        /// The id of the persisted alarm last record.  
        /// This is only valid once saved, the store will create the id.
        /// </summary>
        long Id { get; }

        /// <summary>
        /// The source name - the full cluster:alarm reference.
        /// </summary>
        string SourceName { get; set; }

        /// <summary>
        /// Date and time that the alarm occurrence record was generated.
        /// </summary>
        DateTimeOffset EventTime { get; set; }

        /// <summary>
        /// Date and time the alarm received by the alarm management system.
        /// </summary>
        DateTimeOffset ReceiptTime { get; set; }

        /// <summary>
        /// Indicates whether a summary alarm has been acknowledged by any element. False for individual alarms.
        /// </summary>
        bool IsAcknowledged { get; set; }

        /// <summary>
        /// Indicates whether an alarm has been disabled.
        /// </summary>
        bool IsDisabled { get; set; }

        /// <summary>
        /// Indicates whether an alarm is in a known normal state. 
        /// </summary>
        bool IsGood { get; set; }

        /// <summary>
        /// Indicates whether the alarm is multiple.
        /// </summary>
        bool IsMultiple { get; set; }

        /// <summary>
        /// Indicates whether the alarm is equal to on.
        /// </summary>
        bool IsOn { get; set; }

        /// <summary>
        /// Indicates the state of the alarm.
        /// </summary>
        string State { get; set; }

        /// <summary>
        /// Date and time of the last sequence.
        /// </summary>
        DateTimeOffset LastTagSequenceTime { get; set; }

    }
}
