using System;
using System.Globalization;

namespace JaldeMex.Data
{
    /// <summary>
    /// Converts between <see cref="DateTimeOffset" /> values and the seconds since 1970 (UTC) that
    /// data sources store.
    /// </summary>
    public static class DateTimeConverter
    {
        /// <summary>
        /// The start of the count of seconds, 01/01/1970 00:00:00 UTC.
        /// </summary>
        public static readonly DateTimeOffset EpochTime = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);

        /// <summary>
        /// Returns the whole seconds from <see cref="EpochTime" /> to the given time.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <returns>The seconds since 1970.</returns>
        public static long ToSecondsSince1970(DateTimeOffset time)
        {
            return (time.UtcTicks - EpochTime.UtcTicks) / TimeSpan.TicksPerSecond;
        }

        /// <summary>
        /// Builds a UTC time from seconds since 1970 and the milliseconds within that second,
        /// both given as text.
        /// </summary>
        /// <param name="seconds">The seconds since 1970.</param>
        /// <param name="milliseconds">The milliseconds.</param>
        /// <param name="provider">The format provider of the texts.</param>
        /// <returns>The time.</returns>
        public static DateTimeOffset DateTimeFromSecondsAndMillis(string seconds, string milliseconds, IFormatProvider provider)
        {
            return EpochTime.AddSeconds(long.Parse(seconds, NumberStyles.Integer, provider))
                            .AddMilliseconds(int.Parse(milliseconds, NumberStyles.Integer, provider));
        }
    }
}
