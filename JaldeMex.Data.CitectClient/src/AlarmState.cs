namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Defines the state of an alarm.
    /// </summary>
    public enum AlarmState
    {
        /// <summary>
        /// Alarm is expired. 
        /// </summary>
        Expired,

        /// <summary>
        /// A high deviation alarm.
        /// </summary>
        DeviationHigh,

        /// <summary>
        /// A low deviation alarm.
        /// </summary>
        DeviationLow,

        /// <summary>
        /// A rate alarm.
        /// </summary>
        Rate,

        /// <summary>
        /// Low alarm. 
        /// </summary>
        Low,

        /// <summary>
        /// High alarm.
        /// </summary>
        High,

        /// <summary>
        /// Low-low alarm.
        /// </summary>
        LowLow,

        /// <summary>
        /// High-high alarm. 
        /// </summary>
        HighHigh
    }
}
