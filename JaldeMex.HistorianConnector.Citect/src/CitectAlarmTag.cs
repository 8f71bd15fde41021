using JaldeMex.Data.CitectClient;
using JaldeMex.Data.Orm;

namespace JaldeMex.HistorianConnector.Citect
{
    /// <summary>
    /// Only properties without Ignore are mapped from data source columns through their Alias
    /// names.
    /// </summary>
    public class CitectAlarmTag : BasicAlarmTag, IAlarmTag, IBaseTag
    {
        public CitectAlarmTag() { }

        //
        // The following properties are not populated from the datasource

        #region SourceName property

        /// <summary>
        /// DO NOT USE UNLESS YOU ARE USING AlarmTagManager!
        /// A key to be used as a source name
        /// </summary>
        [Ignore]
        public string SourceName
        {
            // Marked Ignore so it is never read from the data source; AlarmTagManager uses it as
            // the dictionary key.
            get; set;
        }

        #endregion SourceName property

        #region TargetName Property

        /// <summary>
        /// DO NOT USE UNLESS YOU ARE USING AlarmTagManager!
        /// The target name is generated from the source name and supplied to destination providers
        /// </summary>
        [Ignore]
        public string TargetName { get; set; }

        #endregion TargetName Property

        //
        // The following properties are populated from the data source.
        // (Note that they may be null or empty depending upon the
        // source configuration).

        #region High Property

        [Alias("HIGH")]
        public string High
        {
            // Alarm limit values are kept as the raw strings read from the source and may be null
            // or empty.
            get; set;
        }

        #endregion High Property

        #region HighHigh Property

        [Alias("HIGHHIGH")]
        public string HighHigh
        {
            get; set;
        }

        #endregion HighHigh Property

        #region Low Property

        [Alias("LOW")]
        public string Low
        {
            get; set;
        }

        #endregion Low Property

        #region LowLow Property

        [Alias("LOWLOW")]
        public string LowLow
        {
            get; set;
        }

        #endregion LowLow Property

        #region Rate Property

        [Alias("RATE")]
        public string Rate
        {
            get; set;
        }

        #endregion Rate Property

        #region Deviation Property

        [Alias("DEVIATION")]
        public string Deviation
        {
            get; set;
        }

        #endregion Deviation Property

        #region Custom1...8 properties

        /// <summary>
        /// MinimumVersion(7, 30) marks these columns; with a source below that version they may
        /// stay unset.
        /// </summary>
        [MinimumVersion(7, 30)]
        [Alias("CUSTOM1")]
        public string Custom1
        {
            get; set;
        }
        [MinimumVersion(7, 30)]
        [Alias("CUSTOM2")]
        public string Custom2
        {
            get; set;
        }
        [MinimumVersion(7, 30)]
        [Alias("CUSTOM3")]
        public string Custom3
        {
            get; set;
        }
        [MinimumVersion(7, 30)]
        [Alias("CUSTOM4")]
        public string Custom4
        {
            get; set;
        }
        [MinimumVersion(7, 30)]
        [Alias("CUSTOM5")]
        public string Custom5
        {
            get; set;
        }
        [MinimumVersion(7, 30)]
        [Alias("CUSTOM6")]
        public string Custom6
        {
            get; set;
        }
        [MinimumVersion(7, 30)]
        [Alias("CUSTOM7")]
        public string Custom7
        {
            get; set;
        }
        [MinimumVersion(7, 30)]
        [Alias("CUSTOM8")]
        public string Custom8
        {
            get; set;
        }

        #endregion Custom1... 8 properties

        /// <summary>
        /// Explicit implementations expose the base class values through IAlarmTag without adding
        /// public members.
        /// </summary>
        string IAlarmTag.Description { get { return base.Description; } }
        string IAlarmTag.Comment { get { return base.Comment; } }
    }
}
