/*
 * Describes an alarm tag on top of the base tag: its text, limit strings (High, HighHigh, Low,
 * LowLow, Rate, Deviation), alarm type, area, category, priority and custom fields.
 */
using JaldeMex.Data.CitectClient;

namespace JaldeMex.HistorianConnector
{
    public interface IAlarmTag : IBaseTag
    {
        #region Properties

        string Description { get; }

        string Comment { get; }

        string High { get; }

        string HighHigh { get; }

        string Low { get; }

        string LowLow { get; }

        string Rate { get; }

        string Deviation { get; }

        CitectAlarmType AlarmType { get; }

        string Area { get; }

        int Category { get; }

        /// <summary>
        /// Equipment, Item and Custom1 to Custom8 are the only settable members, so they can be
        /// filled in after the tag is built.
        /// </summary>
        string Equipment { get; set; }

        string Item { get; set; }

        string Name { get; }

        int Priority { get; }

        string Custom1 { get; set; }

        string Custom2 { get; set; }

        string Custom3 { get; set; }

        string Custom4 { get; set; }

        string Custom5 { get; set; }

        string Custom6 { get; set; }

        string Custom7 { get; set; }

        string Custom8 { get; set; }

        #endregion
    }
}
