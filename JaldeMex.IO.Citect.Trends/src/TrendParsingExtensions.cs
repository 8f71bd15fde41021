/*
 * Extension helpers on BinaryReader that the trend header parser calls in sequence. They read
 * fixed-length, NUL-terminated UTF-8 text, read and validate the version and history-type words,
 * and read a millisecond interval. Two version predicates decide which field widths the parser
 * uses.
 */
using System;
using System.IO;
using System.Text;

namespace JaldeMex.IO.Citect.Trends
{
    internal static class TrendParsingExtensions
    {
        /// <summary>
        /// Consumes exactly length bytes, so the stream always advances by the full fixed field
        /// width, whatever the text length.
        /// </summary>
        public static string ReadAndConvertString(this BinaryReader reader, int length)
        {
            ThrowHelper.ThrowIfArgumentNull(reader, nameof(reader));
            ThrowHelper.ThrowIfArgumentOutOfRange(length < 1, nameof(length));

            var bytes = reader.ReadBytes(length);
            var value = Encoding.UTF8.GetString(bytes);
            // Cuts the text at the first NUL. For example, an 8-byte field holding CITECT followed
            // by two NULs yields "CITECT". With no NUL, the whole decoded field is kept.
            var terminatorIndex = value.IndexOf('\0');
            if (terminatorIndex >= 0)
            {
                value = value.Substring(0, terminatorIndex);
            }
            return value;
        }

        public static TrendVersion ReadTrendVersion(this BinaryReader reader)
        {
            ThrowHelper.ThrowIfArgumentNull(reader, nameof(reader));

            var version = reader.ReadInt16();
            // Any value at or above TrendVersion.Invalid is rejected. Every other value is cast
            // directly to the enum.
            if (version >= (short)TrendVersion.Invalid)
            {
                throw new InvalidDataException(Properties.Resource.Error_TrendHeader_Version_Invalid);
            }
            return (TrendVersion)version;
        }

        public static TrendHistoryType ReadTrendHistoryType(this BinaryReader reader)
        {
            ThrowHelper.ThrowIfArgumentNull(reader, nameof(reader));

            var historyType = reader.ReadInt16();
            // Only the two known history types pass. Any other 16-bit value aborts parsing with
            // InvalidDataException.
            switch (historyType)
            {
                case (short)TrendHistoryType.Periodic:
                    return TrendHistoryType.Periodic;

                case (short)TrendHistoryType.Event:
                    return TrendHistoryType.Event;

                default:
                    throw new InvalidDataException(Properties.Resource.Error_TrendHeader_HistoryType_Invalid);
            }
        }

        public static TimeSpan ReadTimeSpan(this BinaryReader reader)
        {
            ThrowHelper.ThrowIfArgumentNull(reader, nameof(reader));

            // The 32-bit value is a count of milliseconds. For example, 500 gives a half-second
            // interval.
            var time = reader.ReadInt32();
            return TimeSpan.FromMilliseconds(time);
        }

        /// <summary>Returns true if the version has extended formats.</summary>
        public static bool HasExtendedLogName(this TrendVersion version)
        {
            // Selects the 80-byte log name width in ReadCommonHeader. Other versions use the
            // narrower widths.
            return version == TrendVersion.TwoByteV600 || version == TrendVersion.EightByteV600;
        }

        /// <summary>Returns true if its an 8 byte version.</summary>
        public static bool IsEightByte(this TrendVersion version)
        {
            // Eight-byte versions use 64-bit event numbers and file-time timestamps, and store
            // samples as doubles instead of scaled integers.
            return version == TrendVersion.EightByteV531 || version == TrendVersion.EightByteV600;
        }
    }
}
