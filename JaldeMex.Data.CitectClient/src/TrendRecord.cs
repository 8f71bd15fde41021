using System;
using JaldeMex.Data.Orm;

namespace JaldeMex.Data.CitectClient
{
    /// <summary>
    /// A trend sample returned by a TRNQUERY.
    /// </summary>
    public class TrendRecord
    {
        /// <summary>Gets or sets the sample time, from the DateTime and MSeconds fields.</summary>
        [TimeConversion(TimeConversionMethod.SecondsAndMillisSinceUnixEpoch, "DateTime", "MSeconds")]
        public DateTimeOffset Time { get; set; }

        /// <summary>Gets or sets the value as the server wrote it.</summary>
        public string Value { get; set; }

        /// <summary>Gets or sets the value parsed with the connection's culture.</summary>
        [Ignore]
        public double ValueAsDouble { get; set; }

        /// <summary>Gets or sets the raw quality; bits 4 to 7 hold the trend value quality.</summary>
        public uint Quality { get; set; }
    }
}
