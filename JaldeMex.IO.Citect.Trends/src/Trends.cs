/*
 * Parses trend files: a fixed header followed by a run of sample records. Each public entry point
 * opens the file, calls the private ReadHeader (title and scales, then ReadCommonHeader), and
 * dispatches on HistoryType to a periodic or event reader. Those readers either collect samples
 * into a list or stream each one to an ITrendSampleWriter, optionally keeping only samples in a
 * half-open time range. The header version decides the record layout: eight-byte versions store
 * doubles, with file-time stamps for events, while the others store scaled integers. All parsing
 * is strictly sequential on one BinaryReader, so the header must be fully consumed before any
 * sample is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace JaldeMex.IO.Citect.Trends
{
    /// <summary>
    /// Fields common to the trend header, filled in file order by ReadCommonHeader. The setters are
    /// internal, so only this assembly populates them.
    /// </summary>
    public abstract class CommonHeader
    {
        /// <summary>The version of the trend file.</summary>
        public TrendVersion Version { get; internal set; }

        /// <summary>The start event number.</summary>
        public long StartEventNumber { get; internal set; }

        /// <summary>The name of the log.</summary>
        public string LogName { get; internal set; }

        /// <summary>The security area of this trend.</summary>
        public short Area { get; internal set; }

        /// <summary>The security privilege of this trend.</summary>
        public short Privilege { get; internal set; }

        /// <summary>The history type of the trend file.</summary>
        public TrendHistoryType HistoryType { get; internal set; }

        /// <summary>The sample period of the trend file.</summary>
        public TimeSpan SamplePeriod { get; internal set; }

        /// <summary>The engineering units.</summary>
        public string EngineeringUnits { get; internal set; }

        /// <summary>The format identifier (Citect format that is incompatible with .NET).</summary>
        public int Format { get; internal set; }

        /// <summary>The description of the Citect format.</summary>
        public string FormatDescriptor { get; internal set; }

        /// <summary>The start time of the log.</summary>
        public DateTimeOffset StartTime { get; internal set; }

        /// <summary>The end time of the log.</summary>
        public DateTimeOffset EndTime { get; internal set; }

        /// <summary>The length of data stored in the file pointer.</summary>
        public int DataLength { get; internal set; }

        /// <summary>The file pointer.</summary>
        public int FilePointer { get; internal set; }

        /// <summary>The last recorded event number.</summary>
        public long EndEventNumber { get; internal set; }

        /// <summary>The number of samples that should be in the log.</summary>
        public long SampleCount { get; internal set; }
    }
    
    /// <summary>
    /// Entry points and parsing logic for trend files. It holds no state beyond constant layout
    /// sizes, format masks and marker byte patterns.
    /// </summary>
    public static class TrendFile
    {
        #region Fields

        /// <summary>
        /// Width of the identifier field. After NUL trimming, its text must equal HeaderIdContents.
        /// </summary>
        private const int HeaderIdLength = 8;
        private const string HeaderIdContents = "CITECT";

        /// <summary>
        /// Log name field widths. Two-byte versions use 32 bytes and eight-byte versions use 64,
        /// unless HasExtendedLogName selects the 80-byte width.
        /// </summary>
        private const int EntryLogNameSizeOriginalTwoByte = 32;
        private const int EntryLogNameSizeOriginalEightByte = 64;
        private const int EntryLogNameSizeExtended = 80;

        // header lengths
        private const int HeaderEngineeringUnitsLength = 8;
        /// <summary>
        /// Width of the title field that starts the file, read before the four scale values.
        /// </summary>
        private const int HeaderTitleLength = 112;

        // format masks
        private const int WidthMask = 0xFF;
        /// <summary>
        /// The decimals count sits in the second byte of the format word. WidthMask holds the total
        /// character width.
        /// </summary>
        private const int DecimalsMask = 0xFF00;
        private const int ZeroPaddingMask = 0x10000;
        private const int LeftJustifiedMask = 0x20000;
        private const int EngineeringUnitsDisplayMask = 0x40000;
        private const int ExponentialMask = 0x100000;

        // value markers
        private static readonly byte[] gatedValueInBytes = new byte[] { 0xAA, 0xAA, 0xFF, 0xFF, 0xAA, 0xAA, 0xFF, 0xFF };
        /// <summary>
        /// Both patterns are compared with the bytes of a NaN double in an eight-byte record. A
        /// match with gatedValueInBytes marks the sample Gated, and a match with this pattern marks
        /// it NotAvailable.
        /// </summary>
        private static readonly byte[] invalidValueInBytes = new byte[] { 0xBB, 0xBB, 0xFF, 0xFF, 0xBB, 0xBB, 0xFF, 0xFF };

        #endregion

        #region Public Trend Reading Methods

        /// <summary>Reads all samples of the trend file.</summary>
        /// <param name="path">The path to the file.</param>
        /// <exception cref="FileNotFoundException">The given path does not exist</exception>
        /// <exception cref="InvalidDataException">Invalid data was found in the file</exception>
        public static TrendFileInfo Read(string path)
        {
            // Reads the header, then every sample, into a TrendFileInfo. The whole file is held in
            // memory.
            ThrowHelper.ThrowIfArgumentNull(path, nameof(path));

            FileStream fileStream = null;
            try
            {
                fileStream = File.OpenRead(path);
                using (var reader = new BinaryReader(fileStream))
                {
                    // From here the BinaryReader owns the stream and closes it on dispose.
                    // Clearing the local means the finally block disposes the stream only if the
                    // reader could not be constructed, so it is never disposed twice.
                    fileStream = null;
                    var header = ReadHeader(reader);
                    var trend = new TrendFileInfo(header);
                    // The sample layout depends on the history type. The reader is positioned
                    // right after the header at this point.
                    switch (header.HistoryType)
                    {
                        case Trends.TrendHistoryType.Periodic:
                            trend.Samples = ReadPeriodicTrendSamples(reader, header);
                            break;

                        case Trends.TrendHistoryType.Event:
                            trend.Samples = ReadEventTrendSamples(reader, header);
                            break;

                        default:
                            // ReadCommonHeader already rejects other history types, so this branch
                            // is reached only if that validation changes.
                            throw new InvalidDataException(Properties.Resource.Error_TrendHeader_HistoryType_Invalid);
                    }
                    return trend;
                }
            }
            finally
            {
                fileStream?.Dispose();
            }
        }

        /// <summary>Reads the trend file header.</summary>
        /// <param name="path">The path to the trend file.</param>
        /// <exception cref="InvalidDataException">Invalid data was found in the file</exception>
        public static TrendFileHeader ReadHeader(string path)
        {
            ThrowHelper.ThrowIfArgumentNull(path, nameof(path));

            FileStream fileStream = null;
            try
            {
                fileStream = File.OpenRead(path);
                using (var reader = new BinaryReader(fileStream))
                {
                    fileStream = null;
                    // Only the header bytes are consumed. Sample records are left unread when the
                    // reader closes.
                    return ReadHeader(reader);
                }
            }
            finally
            {
                fileStream?.Dispose();
            }
        }

        /// <summary>Reads all samples of the trend file.</summary>
        /// <param name="path">The path to the file.</param>
        /// <exception cref="FileNotFoundException">The given path does not exist</exception>
        /// <exception cref="InvalidDataException">Invalid data was found in the file</exception>
        public static IReadOnlyCollection<TrendSample> ReadAllSamples(string path)
        {
            ThrowHelper.ThrowIfArgumentNull(path, nameof(path));

            FileStream fileStream = null;
            try
            {
                fileStream = File.OpenRead(path);
                using (var reader = new BinaryReader(fileStream))
                {
                    fileStream = null;
                    var header = ReadHeader(reader);
                    switch (header.HistoryType)
                    {
                        case Trends.TrendHistoryType.Periodic:
                            // The result is the materialised list, so the stream can close as soon
                            // as this returns.
                            return ReadPeriodicTrendSamples(reader, header);

                        case Trends.TrendHistoryType.Event:
                            return ReadEventTrendSamples(reader, header);

                        default:
                            throw new InvalidDataException(Properties.Resource.Error_TrendHeader_HistoryType_Invalid);
                    }
                }
            }
            finally
            {
                fileStream?.Dispose();
            }
        }

        /// <summary>Reads the samples from the trend file that occurred between the given date times.</summary>
        /// <param name="path">The path to the file.</param>
        /// <param name="startTime">The start time (inclusive).</param>
        /// <param name="endTime">The end time (exclusive).</param>
        /// <exception cref="InvalidDataException">Invalid data was found in the file</exception>
        public static IReadOnlyCollection<TrendSample> ReadSamplesInRange(string path, DateTimeOffset startTime, DateTimeOffset endTime)
        {
            ThrowHelper.ThrowIfArgumentNull(path, nameof(path));

            FileStream fileStream = null;
            try
            {
                fileStream = File.OpenRead(path);
                using (var reader = new BinaryReader(fileStream))
                {
                    fileStream = null;
                    var header = ReadHeader(reader);
                    switch (header.HistoryType)
                    {
                        case Trends.TrendHistoryType.Periodic:
                            // Both bounds are passed straight through. No ordering check is made
                            // here, unlike the range overload of ConvertToCsv.
                            return ReadPeriodicTrendSamples(reader, startTime, endTime, header);

                        case Trends.TrendHistoryType.Event:
                            return ReadEventTrendSamples(reader, startTime, endTime, header);

                        default:
                            throw new InvalidDataException(Properties.Resource.Error_TrendHeader_HistoryType_Invalid);
                    }
                }
            }
            finally
            {
                fileStream?.Dispose();
            }
        }

        #endregion

        #region CSV Exporting Functions

        /// <summary>Converts the trend file and all its samples into a CSV file.</summary>
        /// <param name="sourcePath">The path of the trend file.</param>
        /// <param name="destinationPath">The path of the CSV file to output.</param>
        /// <remarks>This will throw an exception if the source file does not exist or if the destination folder does not exist.</remarks>
        /// <exception cref="FileNotFoundException">Source file does not exist.</exception>
        /// <exception cref="InvalidDataException">File specified was not a valid trend file.</exception>
        /// <exception cref="DirectoryNotFoundException">Destination folder does not exist.</exception>
        public static void ConvertToCsv(string sourcePath, string destinationPath)
        {
            // Defaults to keeping invalid samples in the output.
            ConvertToCsv(sourcePath, destinationPath, false);
        }

        /// <summary>Converts the trend file and all its samples into a CSV file.</summary>
        /// <param name="sourcePath">The path of the trend file.</param>
        /// <param name="destinationPath">The path of the CSV file to output. If this file already exists, it will be overwritten.</param>
        /// <param name="excludeInvalidSamples">If true then invalid samples will be omitted from the destination trend file.</param>
        /// <remarks>This will throw an exception if the source file does not exist or if the destination folder does not exist.</remarks>
        /// <exception cref="FileNotFoundException">Source file does not exist.</exception>
        /// <exception cref="InvalidDataException">File specified was not a valid trend file.</exception>
        /// <exception cref="DirectoryNotFoundException">Destination folder does not exist.</exception>
        public static void ConvertToCsv(string sourcePath, string destinationPath, bool excludeInvalidSamples)
        {
            ThrowHelper.ThrowIfArgumentNull(sourcePath, nameof(sourcePath));
            ThrowHelper.ThrowIfArgumentNull(destinationPath, nameof(destinationPath));

            // The writer creates the destination file first, writes the CSV header row, and then
            // receives samples one at a time. Disposing it after the conversion closes the CSV
            // file.
            using (var writer = new CsvTrendSampleStreamWriter(destinationPath, excludeInvalidSamples))
            {
                writer.WriteFileHeader();
                // Delegates to the streaming overload, so no sample list is built.
                ConvertToCsv(sourcePath, writer);
            }
        }

        /// <summary>Reads all samples from the specified trend file.</summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="writer">The writer.</param>
        public static void ConvertToCsv(string sourcePath, ITrendSampleWriter writer)
        {
            ThrowHelper.ThrowIfArgumentNull(sourcePath, nameof(sourcePath));
            ThrowHelper.ThrowIfArgumentNull(writer, nameof(writer));

            FileStream fileStream = null;
            try
            {
                fileStream = File.OpenRead(sourcePath);
                using (var reader = new BinaryReader(fileStream))
                {
                    fileStream = null;
                    // Same open, header and dispatch sequence as Read, but each sample is pushed
                    // to the writer as soon as it is decoded.
                    var header = ReadHeader(reader);
                    switch (header.HistoryType)
                    {
                        case Trends.TrendHistoryType.Periodic:
                            ConvertPeriodicTrendSamples(reader, header, writer);
                            break;
                            
                        case Trends.TrendHistoryType.Event:
                            ConvertEventTrendSamples(reader, header, writer);
                            break;

                        default:
                            throw new InvalidDataException(Properties.Resource.Error_TrendHeader_HistoryType_Invalid);
                    }
                }
            }
            finally
            {
                fileStream?.Dispose();
            }
        }

        /// <summary>Reads all samples from the specified trend file that occurred in between the two given date times.</summary>
        /// <param name="sourcePath">The source path.</param>
        /// <param name="minEventTime">The minimum event time. [Inclusive]</param>
        /// <param name="maxEventTime">The max event time. [Exclusive]</param>
        /// <param name="writer">The writer.</param>
        public static void ConvertToCsv(string sourcePath, DateTimeOffset minEventTime, DateTimeOffset maxEventTime, ITrendSampleWriter writer)
        {
            ThrowHelper.ThrowIfArgumentNull(sourcePath, nameof(sourcePath));
            ThrowHelper.ThrowIfArgumentNull(writer, nameof(writer));
            // Rejects an empty or inverted range before the file is opened. For example, equal min
            // and max throw.
            ThrowHelper.ThrowIfArgumentOutOfRange(maxEventTime <= minEventTime, nameof(maxEventTime));
            
            FileStream fileStream = null;
            try
            {
                fileStream = File.OpenRead(sourcePath);
                using (var reader = new BinaryReader(fileStream))
                {
                    fileStream = null;
                    var header = ReadHeader(reader);
                    switch (header.HistoryType)
                    {
                        case Trends.TrendHistoryType.Periodic:
                            // Every record is still read even when it falls outside the range,
                            // because each read is what advances the stream to the next record.
                            ConvertPeriodicTrendSamples(reader, header, minEventTime, maxEventTime, writer);
                            break;

                        case Trends.TrendHistoryType.Event:
                            ConvertEventTrendSamples(reader, header, minEventTime, maxEventTime, writer);
                            break;

                        default:
                            throw new InvalidDataException(Properties.Resource.Error_TrendHeader_HistoryType_Invalid);
                    }
                }
            }
            finally
            {
                fileStream?.Dispose();
            }
        }

        #endregion

        #region Parsing Functions

        /// <summary>
        /// Each call advances the stream, so the statement order here is the on-disk field order
        /// and must not be rearranged. It expects the reader to sit just after the title and scale
        /// block read by ReadHeader.
        /// </summary>
        internal static void ReadCommonHeader(BinaryReader reader, ref CommonHeader header)
        {
            ThrowHelper.ThrowIfArgumentNull(reader, nameof(reader));
            ThrowHelper.ThrowIfArgumentNull(header, nameof(header));
            
            // read id
            var id = reader.ReadAndConvertString(HeaderIdLength);
            // A mismatch means the file is not a trend file, so parsing stops before any further
            // field is trusted.
            if (id != HeaderIdContents)
            {
                throw new InvalidDataException(Properties.Resource.Error_TrendHeader_Id_Invalid);
            }

            // read file type
            var fileType = reader.ReadInt16();
            // Only file type 0 is accepted.
            if (fileType != 0)
            {
                throw new InvalidDataException(Properties.Resource.Error_TrendHeader_FileType_Invalid);
            }

            // read version
            header.Version = reader.ReadTrendVersion();

            // read start event and log name
            if (header.Version.IsEightByte())
            {
                header.StartEventNumber = reader.ReadInt64();
                // Discards 12 characters between the 64-bit start event number and the log name,
                // keeping later fields aligned.
                reader.ReadChars(12);
                // The log name width depends on both version flags. For example, an eight-byte
                // version without the extended flag reads 64 bytes, while one with it reads 80.
                header.LogName = reader.ReadAndConvertString(header.Version.HasExtendedLogName() ? EntryLogNameSizeExtended : EntryLogNameSizeOriginalEightByte);
            }
            else
            {
                header.StartEventNumber = reader.ReadInt32();
                // Here the start event number is 32 bits. The log name is 32 bytes, or 80 for
                // extended versions.
                header.LogName = reader.ReadAndConvertString(header.Version.HasExtendedLogName() ? EntryLogNameSizeExtended : EntryLogNameSizeOriginalTwoByte);
            }

            // read file mode
            var fileMode = reader.ReadInt32();
            // Only mode 0 is accepted. Anything else aborts with InvalidDataException.
            if (fileMode != 0)
            {
                throw new InvalidDataException(Properties.Resource.Error_TrendHeader_Mode_Invalid);
            }

            // read area
            header.Area = reader.ReadInt16();

            // read privilege
            header.Privilege = reader.ReadInt16();

            // read history type
            header.HistoryType = reader.ReadTrendHistoryType();

            // read sample period in milliseconds
            header.SamplePeriod = reader.ReadTimeSpan();

            // read engineering units
            header.EngineeringUnits = reader.ReadAndConvertString(HeaderEngineeringUnitsLength);

            // read format
            header.Format = reader.ReadInt32();
            // The descriptor is derived once from the raw format word, which is also kept in
            // Format.
            header.FormatDescriptor = GetCitectFormatDescriptor(header.Format);

            // read in start time
            if (header.Version.IsEightByte())
            {
                // windows file time format
                long startTime = reader.ReadInt64();
                // DateTimeOffset ticks are also 100-nanosecond units, so the raw value is added to
                // the 1601 epoch without scaling.
                header.StartTime = DateTimeHelpers.FromTicksSince1601(startTime);

                long endTime = reader.ReadInt64();
                header.EndTime = DateTimeHelpers.FromTicksSince1601(endTime);
            }
            else
            {
                int startTime = reader.ReadInt32();
                // In non-eight-byte versions, times are whole seconds added to
                // DateTimeConverter.EpochTime, so sub-second precision is absent from the header
                // times.
                header.StartTime = DateTimeHelpers.FromSecondsSince1970(startTime);

                int endTime = reader.ReadInt32();
                header.EndTime = DateTimeHelpers.FromSecondsSince1970(endTime);
            }

            // data length is the expected length of the file
            header.DataLength = reader.ReadInt32();

            // file pointer points to the current location in the file
            header.FilePointer = reader.ReadInt32();

            // read end event number
            if (header.Version.IsEightByte())
            {
                // The 64-bit end event number is followed by 6 discarded characters. The 32-bit
                // branch discards 2.
                header.EndEventNumber = reader.ReadInt64();
                reader.ReadChars(6);
            }
            else
            {
                header.EndEventNumber = reader.ReadInt32();
                reader.ReadChars(2);
            }

            // SampleCount drives every sample loop, so it decides how many records are read after
            // the header.
            switch (header.HistoryType)
            {
                case TrendHistoryType.Periodic:
                    // For periodic files the file pointer is used directly as the number of
                    // records.
                    header.SampleCount = header.FilePointer;
                    break;

                case TrendHistoryType.Event:
                    // For event files the count is the difference of the event numbers. For
                    // example, start 10 and end 25 gives 15 records.
                    header.SampleCount = header.EndEventNumber - header.StartEventNumber;
                    break;

                default:
                    throw new InvalidDataException(Properties.Resource.Error_TrendHeader_HistoryType_Invalid);
            }
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// One sample variable is reused and overwritten on every iteration and passed to the
        /// writer right after decoding.
        /// </summary>
        private static void ConvertPeriodicTrendSamples(BinaryReader reader, TrendFileHeader header, ITrendSampleWriter writer)
        {
            var sample = new TrendSample();
            var sampleCount = header.SampleCount;
            for (int i = 0; i < sampleCount; i++)
            {
                ReadPeriodicTrendSample(reader, header, i, ref sample);
                writer.WriteSample(header, sample);
            }
        }

        private static void ConvertEventTrendSamples(BinaryReader reader, TrendFileHeader header, ITrendSampleWriter writer)
        {
            // When either event number is -2, no records are read and the writer receives nothing.
            if (header.EndEventNumber == -2 || header.StartEventNumber == -2)
            {
                return;
            }
            var sample = new TrendSample();
            var sampleCount = header.SampleCount;
            for (int i = 0; i < sampleCount; i++)
            {
                ReadEventTrendSample(reader, header, ref sample);
                writer.WriteSample(header, sample);
            }
        }

        private static void ConvertPeriodicTrendSamples(BinaryReader reader, TrendFileHeader header, DateTimeOffset minEventTime, DateTimeOffset maxEventTime, ITrendSampleWriter writer)
        {
            // Bounds are inclusive at the start and exclusive at the end. Samples outside the
            // range are decoded but not written.
            var minEventTimeInUtc = minEventTime.ToUniversalTime();
            var maxEventTimeInUtc = maxEventTime.ToUniversalTime();

            var sample = new TrendSample();
            var sampleCount = header.SampleCount;
            for (int i = 0; i < sampleCount; i++)
            {
                ReadPeriodicTrendSample(reader, header, i, ref sample);
                if (minEventTimeInUtc <= sample.EventTime && sample.EventTime < maxEventTimeInUtc)
                {
                    writer.WriteSample(header, sample);
                }
            }
        }

        private static void ConvertEventTrendSamples(BinaryReader reader, TrendFileHeader header, DateTimeOffset minEventTime, DateTimeOffset maxEventTime, ITrendSampleWriter writer)
        {
            // The -2 check runs before the bounds are converted, so no work is done in that case.
            if (header.EndEventNumber == -2 || header.StartEventNumber == -2)
            {
                return;
            }
            var minEventTimeInUtc = minEventTime.ToUniversalTime();
            var maxEventTimeInUtc = maxEventTime.ToUniversalTime();

            var sample = new TrendSample();
            var sampleCount = header.SampleCount;
            for (int i = 0; i < sampleCount; i++)
            {
                ReadEventTrendSample(reader, header, ref sample);
                if (minEventTimeInUtc <= sample.EventTime && sample.EventTime < maxEventTimeInUtc)
                {
                    writer.WriteSample(header, sample);
                }
            }
        }

        private static IReadOnlyCollection<TrendSample> ReadPeriodicTrendSamples(BinaryReader reader, TrendFileHeader header)
        {
            // A new sample is created per iteration so that each list entry is a separate value.
            var samples = new List<TrendSample>();
            var sampleCount = header.SampleCount;
            for (int i = 0; i < sampleCount; i++)
            {
                var sample = new TrendSample();
                ReadPeriodicTrendSample(reader, header, i, ref sample);
                samples.Add(sample);
            }
            return samples;
        }

        private static IReadOnlyCollection<TrendSample> ReadEventTrendSamples(BinaryReader reader, TrendFileHeader header)
        {
            if (header.EndEventNumber == -2 || header.StartEventNumber == -2)
            {
                // A -2 start or end event number yields an empty array and leaves the records
                // unread.
                return new TrendSample[0];
            }
            var samples = new List<TrendSample>();
            var sampleCount = header.SampleCount;
            for (int i = 0; i < sampleCount; i++)
            {
                var sample = new TrendSample();
                ReadEventTrendSample(reader, header, ref sample);
                samples.Add(sample);
            }
            return samples;
        }

        private static IReadOnlyCollection<TrendSample> ReadPeriodicTrendSamples(BinaryReader reader, DateTimeOffset minEventTime, DateTimeOffset maxEventTime, TrendFileHeader header)
        {
            var minEventTimeInUtc = minEventTime.ToUniversalTime();
            var maxEventTimeInUtc = maxEventTime.ToUniversalTime();

            var samples = new List<TrendSample>();
            var sampleCount = header.SampleCount;
            for (int i = 0; i < sampleCount; i++)
            {
                var sample = new TrendSample();
                ReadPeriodicTrendSample(reader, header, i, ref sample);
                // Keeps samples with minEventTime <= EventTime < maxEventTime. Every record is
                // still read to keep the stream position correct.
                if (minEventTimeInUtc <= sample.EventTime && sample.EventTime < maxEventTimeInUtc)
                {
                    samples.Add(sample);
                }
            }
            return samples;
        }

        private static IReadOnlyCollection<TrendSample> ReadEventTrendSamples(BinaryReader reader, DateTimeOffset minEventTime, DateTimeOffset maxEventTime, TrendFileHeader header)
        {
            if (header.EndEventNumber == -2 || header.StartEventNumber == -2)
            {
                return new TrendSample[0];
            }
            var minEventTimeInUtc = minEventTime.ToUniversalTime();
            var maxEventTimeInUtc = maxEventTime.ToUniversalTime();

            var samples = new List<TrendSample>();
            var sampleCount = header.SampleCount;
            for (int i = 0; i < sampleCount; i++)
            {
                var sample = new TrendSample();
                ReadEventTrendSample(reader, header, ref sample);
                // Event files can hold out-of-order timestamps only as far as the records do.
                // Filtering tests each record independently and does not stop early.
                if (minEventTimeInUtc <= sample.EventTime && sample.EventTime < maxEventTimeInUtc)
                {
                    samples.Add(sample);
                }
            }
            return samples;
        }

        /// <summary>
        /// Reads the title and four single-precision scale values first, then fills the shared
        /// fields through ReadCommonHeader on the same object. The scales are widened to double
        /// when stored.
        /// </summary>
        private static TrendFileHeader ReadHeader(BinaryReader reader)
        {
            // read title & scales
            var fileHeader = new TrendFileHeader
            {
                Title = reader.ReadAndConvertString(HeaderTitleLength),
                RawZeroScale = reader.ReadSingle(),
                RawFullScale = reader.ReadSingle(),
                EngineeringZeroScale = reader.ReadSingle(),
                EngineeringFullScale = reader.ReadSingle(),
            };

            // read common header
            CommonHeader commonHeader = fileHeader;
            // The base-typed local lets the subclass instance be filled by ReadCommonHeader, so
            // fileHeader already holds all the common fields afterwards.
            ReadCommonHeader(reader, ref commonHeader);
            return fileHeader;
        }
        
        /// <summary>
        /// Periodic records hold no timestamp. The time comes from the record index.
        /// </summary>
        private static void ReadPeriodicTrendSample(BinaryReader reader, TrendFileHeader header, int sampleIndex, ref TrendSample sample)
        {
            if (header.Version.IsEightByte())
            {
                ReadEightBytePeriodicSample(reader, ref sample);
            }
            else
            {
                ReadTwoBytePeriodicSample(reader, header, ref sample);
            }
            // For example, with a 500 ms period, index 4 gives StartTime plus 2000 ms.
            sample.EventTime = header.StartTime.AddMilliseconds(sampleIndex * header.SamplePeriod.TotalMilliseconds);
        }

        /// <summary>
        /// Event records carry their own time, so no index is needed.
        /// </summary>
        private static void ReadEventTrendSample(BinaryReader reader, TrendFileHeader header, ref TrendSample sample)
        {
            if (header.Version.IsEightByte())
            {
                ReadEightByteEventSample(reader, ref sample);
            }
            else
            {
                ReadTwoByteEventSample(reader, header, ref sample);
            }
        }

        /// <summary>
        /// Reads one 8-byte double with no timestamp.
        /// </summary>
        private static void ReadEightBytePeriodicSample(BinaryReader reader, ref TrendSample sample)
        {
            var value = reader.ReadDouble();
            // Marker patterns are checked only for NaN values. Any other NaN becomes double.NaN
            // with both flags clear, and non-NaN values pass through unchanged.
            if (double.IsNaN(value))
            {
                var bytes = BitConverter.GetBytes(value);
                if (IsGatedValue(bytes))
                {
                    sample.Gated = true;
                    sample.NotAvailable = false;
                    sample.Value = 0.0;
                }
                else if (!IsValidValue(bytes))
                {
                    sample.Gated = false;
                    sample.NotAvailable = true;
                    sample.Value = 0.0;
                }
                else
                {
                    sample.Gated = false;
                    sample.NotAvailable = false;
                    sample.Value = double.NaN;
                }
            }
            else
            {
                sample.Gated = false;
                sample.NotAvailable = false;
                sample.Value = value;
            }
        }

        /// <summary>
        /// Each record is a double followed by a 64-bit file-time tick count, 16 bytes in total.
        /// </summary>
        private static void ReadEightByteEventSample(BinaryReader reader, ref TrendSample sample)
        {
            var value = reader.ReadDouble();
            var eventTimeTicks = reader.ReadInt64();
            // The event time is absolute from the 1601 epoch, not an offset from the header start
            // time.
            sample.EventTime = DateTimeHelpers.FromTicksSince1601(eventTimeTicks);
            
            if (double.IsNaN(value))
            {
                var bytes = BitConverter.GetBytes(value);
                if (IsGatedValue(bytes))
                {
                    sample.Gated = true;
                    sample.NotAvailable = false;
                    sample.Value = 0.0;
                }
                else if (!IsValidValue(bytes))
                {
                    sample.Gated = false;
                    sample.NotAvailable = true;
                    sample.Value = 0.0;
                }
                else
                {
                    sample.Gated = false;
                    sample.NotAvailable = false;
                    sample.Value = double.NaN;
                }
            }
            else
            {
                sample.Gated = false;
                sample.NotAvailable = false;
                sample.Value = value;
            }
        }
        
        /// <summary>
        /// Each record has three 32-bit fields: the raw value, then a seconds offset and a
        /// milliseconds offset from the header StartTime.
        /// </summary>
        private static void ReadTwoByteEventSample(BinaryReader reader, TrendFileHeader header, ref TrendSample sample)
        {
            var rawValue = reader.ReadInt32();
            var offsetSeconds = reader.ReadInt32();
            var offsetMilliseconds = reader.ReadInt32();
            
            // For example, 90 seconds and 250 milliseconds give StartTime plus 90.25 seconds.
            sample.EventTime = header.StartTime.AddSeconds(offsetSeconds).AddMilliseconds(offsetMilliseconds);
            // Marker checks use only the low 16 bits of the raw value, while scaling uses the full
            // 32-bit value.
            if (IsGatedValue((short)rawValue))
            {
                sample.NotAvailable = false;
                sample.Gated = true;
                sample.Value = 0.0;
            }
            else if (!IsValidValue((short)rawValue))
            {
                sample.NotAvailable = true;
                sample.Gated = false;
                sample.Value = 0.0;
            }
            else
            {
                sample.NotAvailable = false;
                sample.Gated = false;
                // The scale divisor is 320000. For example, a raw value of 160000 with engineering
                // scale 0 to 100 gives 50.
                sample.Value = (rawValue / 320000d) * (header.EngineeringFullScale - header.EngineeringZeroScale) + header.EngineeringZeroScale;
            }
        }

        /// <summary>
        /// Each record is a single 16-bit value. The time is set afterwards by
        /// ReadPeriodicTrendSample.
        /// </summary>
        private static void ReadTwoBytePeriodicSample(BinaryReader reader, TrendFileHeader header, ref TrendSample sample)
        {
            var rawValue = reader.ReadInt16(); // 2 bytes
            // -32002 marks a gated sample and -32001 an unavailable one. Both give a Value of 0.0.
            if (IsGatedValue(rawValue))
            {
                sample.NotAvailable = false;
                sample.Gated = true;
                sample.Value = 0.0;
            }
            else if (!IsValidValue(rawValue))
            {
                sample.NotAvailable = true;
                sample.Gated = false;
                sample.Value = 0.0;
            }
            else
            {
                sample.NotAvailable = false;
                sample.Gated = false;
                // The value is scaled linearly from 0..32000 onto the engineering range. For
                // example, raw 16000 with zero 0 and full 100 gives 50. Raw values above 32000
                // extrapolate past full scale.
                sample.Value = (rawValue / 32000d) * (header.EngineeringFullScale - header.EngineeringZeroScale) + header.EngineeringZeroScale;
            }
        }

        /// <summary>
        /// Returns true only when all eight bytes exactly match gatedValueInBytes. A null or
        /// wrong-length input gives false.
        /// </summary>
        private static bool IsGatedValue(byte[] value)
        {
            if (value == null)
            {
                return false;
            }
            if (value.Length != gatedValueInBytes.Length)
            {
                return false;
            }
            for (var i = 0; i < gatedValueInBytes.Length; i++)
            {
                if (value[i] != gatedValueInBytes[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsGatedValue(short value)
        {
            // The 16-bit sentinel for a gated sample.
            return value == -32002;
        }

        private static bool IsValidValue(short value)
        {
            // Every 16-bit value except -32001 counts as valid.
            return value != -32001;
        }

        /// <summary>
        /// Returns false when the bytes exactly match invalidValueInBytes, and also when the input
        /// is null. A length mismatch or any differing byte gives true.
        /// </summary>
        private static bool IsValidValue(byte[] value)
        {
            if (value == null)
            {
                return false;
            }
            if (value.Length != invalidValueInBytes.Length)
            {
                return true;
            }
            for (var i = 0; i < invalidValueInBytes.Length; i++)
            {
                if (value[i] != invalidValueInBytes[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a picture string from the format word: '#' characters for the width, a '.' for
        /// decimals, flag characters written from index 2 onward, and an EU suffix.
        /// </summary>
        private static string GetCitectFormatDescriptor(int format)
        {
            // Divides the masked bits by WidthMask to get the decimal count. For example, format
            // 0x0205 gives 0x0200 / 0xFF = 2 decimals and a width of 5.
            var decimals = (format & DecimalsMask) / WidthMask;
            int flagPosition = 2;
            string description = new string('#', (format & WidthMask) - decimals);
            if (decimals > 0)
            {
                // One '#' is dropped and the decimal part appended. With width 5 and 2 decimals,
                // "###" becomes "##.##".
                description = description.Substring(0, description.Length - 1);
                description = description + "." + new string('#', decimals);
            }
            // Each set flag writes its character at the next position, starting at index 2. A
            // zero-padding flag shifts the left-justify character to index 3.
            if ((format & ZeroPaddingMask) == ZeroPaddingMask)
            {
                description = StringMid(description, flagPosition, '0');
                flagPosition++;
            }
            if ((format & LeftJustifiedMask) == LeftJustifiedMask)
            {
                description = StringMid(description, flagPosition, '-');
                flagPosition++;
            }
            if ((format & ExponentialMask) == ExponentialMask)
            {
                description = StringMid(description, flagPosition, 's');
            }
            if ((format & EngineeringUnitsDisplayMask) == EngineeringUnitsDisplayMask)
            {
                // Appended after all flag placement. For example, 0x40005 gives "#####EU".
                description += "EU";
            }
            return description;
        }

        /// <summary>
        /// Replaces a single character at indexToReplace. The index must lie inside the string, or
        /// the array access throws IndexOutOfRangeException.
        /// </summary>
        private static string StringMid(string input, int indexToReplace, char replacement)
        {
            var chars = input.ToCharArray();
            chars[indexToReplace] = replacement;
            return new string(chars);
        }

        #endregion
    }

    /// <summary>
    /// The full header: the title and scale values read first by ReadHeader, plus the inherited
    /// common fields. The internal constructor means only the parser creates instances.
    /// </summary>
    public class TrendFileHeader : CommonHeader
    {
        internal TrendFileHeader() { }

        public string Title { get; internal set; }
        public double RawZeroScale { get; internal set; } 
        public double RawFullScale { get; internal set; } 
        /// <summary>
        /// The engineering zero and full scale values give the target range for the linear scaling
        /// of integer samples in the two-byte readers.
        /// </summary>
        public double EngineeringZeroScale { get; internal set; } 
        public double EngineeringFullScale { get; internal set; }
    }
}
