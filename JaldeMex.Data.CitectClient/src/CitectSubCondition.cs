namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Values are implicit, so inserting a member shifts every later value.
    /// </summary>
    public enum CitectSubCondition
    {
        None = 0,

        HighHigh,

        High,

        Low,

        LowLow,

        True,

        Major,

        Minor,

        // Multi-Digital Alarm

        MultiDigitalState0,
        /// <summary>
        /// MultiDigitalState0 follows Minor and takes 8, so State7 is 15.
        /// </summary>
        State1,
        State2,
        State3,
        State4,
        State5,
        State6,
        State7
    }
}
