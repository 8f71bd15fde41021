using System;
using JaldeMex.Data.Orm;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// An alarm sample returned by an ALMQUERY.
    /// </summary>
    public class AlarmQueryRecord
    {
        /// <summary>Gets or sets the sample time, from the DateTime and MSeconds fields.</summary>
        [TimeConversion(TimeConversionMethod.SecondsAndMillisSinceUnixEpoch, "DateTime", "MSeconds")]
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>Gets or sets the raw value mask of the Value field.</summary>
        [Alias("Value")]
        public uint RawValue { get; set; }

        /// <summary>Gets the flags and state held by <see cref="RawValue" />.</summary>
        [Ignore]
        public AlarmQueryValue Value => new AlarmQueryValue(RawValue);

        public string Comment { get; set; }
    }
}
