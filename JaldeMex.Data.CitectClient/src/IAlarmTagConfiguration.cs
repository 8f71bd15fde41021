namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// Represents a Citect alarm tag configuration.
    /// </summary>
    public interface IAlarmTagConfiguration : ITagBase
    {
        /// <summary>Gets the type of the alarm tag.</summary>
        CitectAlarmType AlarmType { get; }

        /// <summary>Gets the tag name.</summary>
        string Name { get; }

        /// <summary>Gets or sets the text which represents important equipment in the industrial plant, e.g. a pump.</summary>
        /// <example>PMP_0030</example>
        string Equipment { get; set; }

        /// <summary>Gets the area.</summary>
        string Area { get; }

        /// <summary>Gets the priority of the alarm condition.</summary>
        int Priority { get; }

        /// <summary>Gets the condition that describes the state of the tag, e.g, HH_ALARM</summary>
        int Category { get; }

        /// <summary>Gets or sets which part of the equipment in the plant has the problem, e.g. a pump motor.</summary>
        string Item { get; set; }
    }
}
