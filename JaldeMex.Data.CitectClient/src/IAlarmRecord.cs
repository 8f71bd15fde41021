namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Represents the Citect alarm summary record structure.
    /// </summary>
    public interface IAlarmRecord : IPersistedAlarmRecord, ITagBase
    {
        /// <summary>Gets or sets the event time dst offset in minutes.</summary>
        int EventTimeDstOffsetMinutes { get; set; }

        /// <summary>Gets or sets the message.</summary>
        string Message { get; set; }

        /// <summary>Gets or sets the name of the user which triggered the alarm event.</summary>
        string UserName { get; set; }

        /// <summary>Gets or sets the location where the alarm event was triggered.</summary>
        string UserLocation { get; set; }
    }
}
