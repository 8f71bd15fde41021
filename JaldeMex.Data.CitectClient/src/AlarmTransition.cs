using System;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// The raising of an alarm condition, kept until the alarm is both cleared and acknowledged.
    /// </summary>
    public class AlarmTransition
    {
        public AlarmTransition(CitectCondition condition, CitectSubCondition subCondition, DateTimeOffset time, int dstOffsetMinutes, string alarmId)
        {
            Condition = condition;
            SubCondition = subCondition;
            Time = time;
            DstOffsetMinutes = dstOffsetMinutes;
            AlarmId = alarmId;
        }

        public CitectCondition Condition { get; private set; }

        public CitectSubCondition SubCondition { get; private set; }

        /// <summary>Gets the time the alarm was raised.</summary>
        public DateTimeOffset Time { get; private set; }

        public int DstOffsetMinutes { get; private set; }

        public string AlarmId { get; private set; }

        public bool Acknowledged { get; set; }

        public bool Cleared { get; set; }
    }
}
