using System;
namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Represents the Citect alarm summary record structure.
    /// </summary>
    public interface IPersistedAlarmRecord
    {
        /// <summary>Gets or sets the value.</summary>
        AlarmQueryValue Value { get; set; }

        /// <summary>
        /// Time the record reached the client, which can differ from the event time.
        /// </summary>
        DateTimeOffset ReceiptTime { get; set; }

        /// <summary>
        /// Time the event occurred at the source.
        /// </summary>
        DateTimeOffset EventTime { get; set; }
    }
}
