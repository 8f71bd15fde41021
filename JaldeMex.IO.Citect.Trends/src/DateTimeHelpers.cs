using System;
using JaldeMex.Data;

namespace JaldeMex.IO.Citect.Trends
{
    internal static class DateTimeHelpers
    {
        /// <summary>
        /// Base for eight-byte version timestamps, which count 100-nanosecond ticks from this UTC
        /// instant; one .NET tick is the same unit, so AddTicks needs no scaling.
        /// </summary>
        public static readonly DateTimeOffset FileTimeEpochTime = new DateTimeOffset(1601, 1, 1, 0, 0, 0, TimeSpan.Zero);

        /// <summary>
        /// Two-byte versions store whole seconds as a signed 32-bit count, so values before the
        /// epoch come out negative rather than failing.
        /// </summary>
        public static DateTimeOffset FromSecondsSince1970(int seconds)
        {
            return DateTimeConverter.EpochTime.AddSeconds(seconds);
        }

        /// <summary>Takes the ticks since 01/01/1601 and converts them to a date time offset.</summary>
        public static DateTimeOffset FromTicksSince1601(long ticks)
        {
            return FileTimeEpochTime.AddTicks(ticks);
        }
    }
}
