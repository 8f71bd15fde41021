using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using JaldeMex.IO.Citect.Trends;

namespace JaldeMex.Tests.Support
{
    /// <summary>One sample to write into a trend data file: a value, or a gated or not-available mark.</summary>
    public sealed class TrendPoint
    {
        public DateTimeOffset Time { get; private set; }
        public double Value { get; private set; }
        public bool Gated { get; private set; }
        public bool NotAvailable { get; private set; }

        public static TrendPoint Valid(DateTimeOffset time, double value) => new TrendPoint { Time = time, Value = value };
        public static TrendPoint GatedAt(DateTimeOffset time) => new TrendPoint { Time = time, Gated = true };
        public static TrendPoint NotAvailableAt(DateTimeOffset time) => new TrendPoint { Time = time, NotAvailable = true };
    }

    /// <summary>
    /// The common header of a data file, as its master file lists it. <see cref="TrendFileBuilder.WriteDataFile"/>
    /// returns it filled in; a test may change any field (e.g. FileName to a Windows path) before writing the master.
    /// </summary>
    public sealed class TrendFileEntry
    {
        /// <summary>The file name stored in the master file (by default the data file's plain name).</summary>
        public string FileName { get; set; }
        public TrendVersion Version { get; set; }
        public TrendHistoryType HistoryType { get; set; }
        public string LogName { get; set; }
        public string EngineeringUnits { get; set; }
        public TimeSpan SamplePeriod { get; set; }
        public DateTimeOffset StartTime { get; set; }
        /// <summary>Just after the last sample: start + count * period (periodic), last sample + 1 s (event).</summary>
        public DateTimeOffset EndTime { get; set; }
        public int SampleCount { get; set; }
    }

    /// <summary>
    /// Writes binary trend history files in the layout that JaldeMex.IO.Citect.Trends parses: data files
    /// (periodic or event, two-byte or eight-byte versions) and master (.HST) files listing them.
    /// All values little-endian; strings fixed-width, NUL-padded; padding is zero.
    /// </summary>
    public static class TrendFileBuilder
    {
        private static readonly DateTime Epoch1601 = new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTimeOffset Epoch1970 = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
        private static readonly byte[] GatedBytes = { 0xAA, 0xAA, 0xFF, 0xFF, 0xAA, 0xAA, 0xFF, 0xFF };
        private static readonly byte[] NotAvailableBytes = { 0xBB, 0xBB, 0xFF, 0xFF, 0xBB, 0xBB, 0xFF, 0xFF };
        private const short GatedRaw = -32002;
        private const short NotAvailableRaw = -32001;

        /// <summary>
        /// Writes a trend data file holding <paramref name="samples"/> (at least one, in time order).
        /// Periodic: the samples must be evenly spaced (the period is the gap between the first two, 1 s for a
        /// single sample); a two-byte periodic file must start on a whole second. Event: any times.
        /// Two-byte values are stored raw over the engineering range, so pick values that scale exactly
        /// (e.g. 12.5 or 50 of 0..100). An out-of-range version or history type is written as given.
        /// </summary>
        /// <returns>The entry to list this file in a master file.</returns>
        public static TrendFileEntry WriteDataFile(string path, TrendHistoryType historyType, TrendVersion version,
            IReadOnlyList<TrendPoint> samples, double engineeringZero = 0, double engineeringFull = 100, string units = "%")
        {
            if (samples == null || samples.Count == 0) throw new ArgumentException("At least one sample is needed.", nameof(samples));
            var periodic = historyType != TrendHistoryType.Event;
            var first = samples[0].Time;
            var period = !periodic ? TimeSpan.Zero : samples.Count > 1 ? samples[1].Time - first : TimeSpan.FromSeconds(1);
            var start = first;
            if (periodic)
            {
                for (var i = 0; i < samples.Count; i++)
                    if (samples[i].Time != first + TimeSpan.FromTicks(period.Ticks * i))
                        throw new ArgumentException("Periodic samples must be evenly spaced.", nameof(samples));
                if (!IsEightByte(version) && first.UtcTicks % TimeSpan.TicksPerSecond != 0)
                    throw new ArgumentException("A two-byte periodic file starts on a whole second.", nameof(samples));
            }
            else if (!IsEightByte(version))
            {
                start = first.AddTicks(-(first.UtcTicks % TimeSpan.TicksPerSecond));
            }
            var last = samples[samples.Count - 1].Time;
            var entry = new TrendFileEntry
            {
                FileName = Path.GetFileName(path),
                Version = version,
                HistoryType = historyType,
                LogName = Path.GetFileNameWithoutExtension(path),
                EngineeringUnits = units,
                SamplePeriod = period,
                StartTime = start,
                EndTime = periodic ? first + TimeSpan.FromTicks(period.Ticks * samples.Count) : last.AddSeconds(1),
                SampleCount = samples.Count,
            };

            using (var writer = new BinaryWriter(File.Create(path)))
            {
                WriteString(writer, "Trend " + entry.LogName, 112);
                writer.Write(0f);
                writer.Write(32000f);
                writer.Write((float)engineeringZero);
                writer.Write((float)engineeringFull);
                WriteCommonHeader(writer, entry);
                foreach (var sample in samples)
                {
                    if (IsEightByte(version))
                    {
                        WriteDouble(writer, sample);
                        if (!periodic) writer.Write(sample.Time.UtcTicks - Epoch1601.Ticks);
                    }
                    else if (periodic)
                    {
                        writer.Write(sample.Gated ? GatedRaw : sample.NotAvailable ? NotAvailableRaw
                            : checked((short)Math.Round((sample.Value - engineeringZero) / (engineeringFull - engineeringZero) * 32000)));
                    }
                    else
                    {
                        writer.Write(sample.Gated ? GatedRaw : sample.NotAvailable ? NotAvailableRaw
                            : checked((int)Math.Round((sample.Value - engineeringZero) / (engineeringFull - engineeringZero) * 320000)));
                        var offset = sample.Time - start;
                        writer.Write((int)(offset.Ticks / TimeSpan.TicksPerSecond));
                        writer.Write((int)(offset.Ticks % TimeSpan.TicksPerSecond / TimeSpan.TicksPerMillisecond));
                    }
                }
            }
            return entry;
        }

        /// <summary>Writes a master (.HST) file of the given version listing <paramref name="entries"/> in the order given.</summary>
        public static void WriteMasterFile(string path, TrendVersion version, params TrendFileEntry[] entries)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                WriteString(writer, "Master " + Path.GetFileNameWithoutExtension(path), 128);
                writer.Write(Encoding.ASCII.GetBytes("TORLEREN"));
                writer.Write((short)0); // type
                writer.Write((short)version);
                writer.Write(new byte[4]);
                writer.Write(0); // mode
                writer.Write((short)Math.Max(entries.Length, 1)); // maximum files
                writer.Write((short)entries.Length); // count
                writer.Write((short)0);
                writer.Write((short)0); // add-on count
                writer.Write(new byte[20]);
                foreach (var entry in entries)
                {
                    WriteString(writer, entry.FileName, IsEightByte(version) ? 272 : 144);
                    WriteCommonHeader(writer, entry);
                }
            }
        }

        /// <summary>
        /// Writes the trend <paramref name="tag"/> into <paramref name="folder"/>: the data file "tag.000" and the
        /// master file "tag.HST" listing it (master of the same version).
        /// </summary>
        public static TrendFileEntry WriteTrend(string folder, string tag, TrendHistoryType historyType, TrendVersion version,
            IReadOnlyList<TrendPoint> samples, double engineeringZero = 0, double engineeringFull = 100, string units = "%")
        {
            var entry = WriteDataFile(Path.Combine(folder, tag + ".000"), historyType, version, samples, engineeringZero, engineeringFull, units);
            WriteMasterFile(Path.Combine(folder, tag + ".HST"), version, entry);
            return entry;
        }

        private static bool IsEightByte(TrendVersion version) =>
            version == TrendVersion.EightByteV531 || version == TrendVersion.EightByteV600;

        private static void WriteCommonHeader(BinaryWriter writer, TrendFileEntry entry)
        {
            var eightByte = IsEightByte(entry.Version);
            var extended = entry.Version == TrendVersion.TwoByteV600 || entry.Version == TrendVersion.EightByteV600;
            var evented = entry.HistoryType == TrendHistoryType.Event;
            WriteString(writer, "CITECT", 8);
            writer.Write((short)0); // file type
            writer.Write((short)entry.Version);
            if (eightByte)
            {
                writer.Write(0L); // start event number
                writer.Write(new byte[12]);
            }
            else
            {
                writer.Write(0);
            }
            WriteString(writer, entry.LogName, extended ? 80 : eightByte ? 64 : 32);
            writer.Write(0); // mode
            writer.Write((short)0); // area
            writer.Write((short)0); // privilege
            writer.Write((short)entry.HistoryType);
            writer.Write((int)entry.SamplePeriod.TotalMilliseconds);
            WriteString(writer, entry.EngineeringUnits, 8);
            writer.Write(0); // format
            if (eightByte)
            {
                writer.Write(entry.StartTime.UtcTicks - Epoch1601.Ticks);
                writer.Write(entry.EndTime.UtcTicks - Epoch1601.Ticks);
            }
            else
            {
                writer.Write((int)((entry.StartTime - Epoch1970).Ticks / TimeSpan.TicksPerSecond));
                writer.Write((int)((entry.EndTime - Epoch1970).Ticks / TimeSpan.TicksPerSecond));
            }
            writer.Write(0); // data length (unused)
            writer.Write(evented ? 0 : entry.SampleCount); // file pointer: the sample count of a periodic file
            if (eightByte)
            {
                writer.Write((long)(evented ? entry.SampleCount : 0)); // end event number
                writer.Write(new byte[6]);
            }
            else
            {
                writer.Write(evented ? entry.SampleCount : 0);
                writer.Write(new byte[2]);
            }
        }

        private static void WriteDouble(BinaryWriter writer, TrendPoint sample)
        {
            writer.Write(sample.Gated ? GatedBytes : sample.NotAvailable ? NotAvailableBytes : BitConverter.GetBytes(sample.Value));
        }

        private static void WriteString(BinaryWriter writer, string text, int width)
        {
            var field = new byte[width];
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            Array.Copy(bytes, field, Math.Min(bytes.Length, width));
            writer.Write(field);
        }
    }
}
