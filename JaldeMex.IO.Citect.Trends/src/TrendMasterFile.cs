using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using JaldeMex.Collections.Generic;

namespace JaldeMex.IO.Citect.Trends {
    /// <summary>
    /// Provide methods to read a trend history master file.
    /// </summary>
    public static class TrendMasterFile {
        #region Constants
        private const int HeaderTitleLength = 128;
        private const int HeaderIdLength = 8;
        private const string HeaderIdContents = "TORLEREN";
        private const int EntryFileNameSizeEightByte = 272;
        private const int EntryFileNameSizeTwoByte = 144;
        #endregion

        #region Methods
        /// <summary>
        /// Reads the specified trend master file into memory.
        /// </summary>
        /// <param name="path">The trend master file path.</param>
        /// <returns>A <see cref="TrendMasterFileInfo"/>.</returns>
        /// <remarks>
        /// <paramref name="path"/> can be the absolute path to the master file, such as;
        /// <code>
        /// C:\ProgramData\JaldeMex\Citect SCADA 2015\User\Demo_2013_04_15\Hist\TRND_HIST.MDB\trend.mdb
        /// </code>
        /// </remarks>
        /// <seealso cref="ReadHeader"/>
        /// <seealso cref="ReadAllEntries"/>
        public static TrendMasterFileInfo Read(string path) {
            ThrowHelper.ThrowIfArgumentNull(path, "path");

            FileStream stream = null;

            try {
                // If BinaryReader construction throws, stream is still non-null and the finally
                // block disposes it.
                stream = File.OpenRead(path);

                using (BinaryReader reader = new BinaryReader(stream)) {
                    // assigned to null to ensure that it is not disposed when reader is disposed
                    stream = null;

                    // The header must be read first, because it sets the entry count and the file
                    // name width used for each entry.
                    TrendMasterFileHeader fileHeader = ReadHeader(reader);
                    IReadOnlyCollection<TrendMasterFileEntry> masterFileEntries = ReadMasterFileEntries(fileHeader, reader);

                    return new TrendMasterFileInfo(fileHeader, masterFileEntries);
                }
            }
            finally {
                if (stream != null) {
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads the header portion of the specified trend master file into memory.
        /// </summary>
        /// <param name="path">The trend master file path.</param>
        /// <returns>A <see cref="TrendMasterFileHeader"/>.</returns>
        /// <seealso cref="Read"/>
        public static TrendMasterFileHeader ReadHeader(string path) {
            ThrowHelper.ThrowIfArgumentNull(path, "path");

            FileStream stream = null;

            try {
                stream = File.OpenRead(path);

                using (BinaryReader reader = new BinaryReader(stream)) {
                    // assigned to null to ensure that it is not disposed when reader is disposed
                    stream = null;

                    return ReadHeader(reader);
                }
            }
            finally {
                if (stream != null) {
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads all entries from the specified trend master file into memory.
        /// </summary>
        /// <param name="path">The trend master file path.</param>
        /// <returns>A collection of <see cref="TrendMasterFileEntry"/> entries.</returns>
        /// <seealso cref="Read"/>
        public static IReadOnlyCollection<TrendMasterFileEntry> ReadAllEntries(string path) {
            ThrowHelper.ThrowIfArgumentNull(path, "path");

            FileStream stream = null;

            try {
                stream = File.OpenRead(path);

                using (BinaryReader reader = new BinaryReader(stream)) {
                    // assigned to null to ensure that it is not disposed when reader is disposed
                    stream = null;

                    TrendMasterFileHeader fileHeader = ReadHeader(reader);
                    return ReadMasterFileEntries(fileHeader, reader);
                }
            }
            finally {
                if (stream != null) {
                    stream.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads all sample values from the specified trend master file to CSV files in <paramref name="destinationFolder"/>.
        /// </summary>
        /// <param name="sourcePath">The trend master file path.</param>
        /// <param name="destinationFolder">The destination folder.</param>
        /// <seealso cref="TrendFile.ConvertToCsv(string, string)"/>
        public static void ConvertAllSamplesToCsv(string sourcePath, string destinationFolder) {
            ThrowHelper.ThrowIfArgumentNull(sourcePath, "sourcePath");
            ThrowHelper.ThrowIfArgumentNull(destinationFolder, "destinationFolder");
            ThrowHelper.ThrowArgumentException(!Directory.Exists(destinationFolder), destinationFolder, Properties.Resource.Error_DestinationFolderDoesNotExist);

            TrendMasterFileInfo info = Read(sourcePath);

            // An empty master file produces no output and no error.
            if (info == null || (info.Entries.Count < 1)) {
                return;
            }

            // Listed history files are looked up in the same folder as the master file, not at the
            // path stored in the entry.
            string root = Path.GetDirectoryName(sourcePath);

            if(root == null) {
                return;
            }

            foreach (var entry in info.Entries) {
                // Only the file name part of the stored path is kept, so a stored directory is
                // ignored.
                string fileName = Path.GetFileName(entry.FileName);

                if (fileName == null) {
                    continue;
                }

                string src = Path.Combine(root, fileName);

                // NOTE: since a trend can be resized, multiple trend snapshots (written to csv)
                // may exists for the same trend; thus the need to include the start date.
                string newFileName = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0}.{1:yyyy-MM-dd-HHmmss}.CSV",
                    Path.GetFileNameWithoutExtension(fileName),
                    entry.StartTime);

                string dst = Path.Combine(destinationFolder, newFileName);

                // Listed files that no longer exist are silently skipped, and the remaining files
                // are still converted.
                if (File.Exists(src)) {
                    TrendFile.ConvertToCsv(src, dst);
                }
            }
        }

        /// <summary>
        /// The header fields are read in a fixed order, and each read advances the stream; any
        /// change of order or size shifts every field after it.
        /// </summary>
        [SuppressMessage("Reliability", "CA2001:AvoidCallingProblematicMethods", MessageId = "System.IO.BinaryReader.ReadChars", Justification = "This is intentional.")]
        private static TrendMasterFileHeader ReadHeader(BinaryReader reader) {
            TrendMasterFileHeader header = new TrendMasterFileHeader();

            header.Title = reader.ReadAndConvertString(HeaderTitleLength);

            string id = reader.ReadAndConvertString(HeaderIdLength);

            // The check runs after the title has been read, so the id is expected at byte offset
            // 128 of the file.
            if (id != HeaderIdContents) {
                throw new InvalidDataException(Properties.Resource.Error_TrendHeader_Id_Invalid);
            }

            short type = reader.ReadInt16();

            // Only file type 0 is accepted; any other value stops the read with
            // InvalidDataException.
            if (type != 0) {
                throw new InvalidDataException(Properties.Resource.Error_TrendHeader_FileType_Invalid);
            }

            header.Version = reader.ReadTrendVersion();
            // Reserved fields are read only to move the position past them.
            reader.ReadChars(4); // Reserved
            int mode = reader.ReadInt32();

            if (mode != 0) {
                throw new InvalidDataException(Properties.Resource.Error_TrendHeader_Mode_Invalid);
            }

            header.MaximumFiles = reader.ReadInt16();
            header.Count = reader.ReadInt16();
            reader.ReadInt16(); // Reserved
            header.AddOnCount = reader.ReadInt16();
            // This skip places the reader at the first entry, which begins directly after the
            // header.
            reader.ReadBytes(20); // Reserved

            return header;
        }

        private static IReadOnlyCollection<TrendMasterFileEntry> ReadMasterFileEntries(TrendMasterFileHeader header, BinaryReader reader) {
            List<TrendMasterFileEntry> entries = new List<TrendMasterFileEntry>();

            // Entries are read for Count plus AddOnCount, so slots prepared for later use are
            // included as well as the saved files.
            for (int i = 0; i < (header.Count + header.AddOnCount); i++) {
                TrendMasterFileEntry entry = new TrendMasterFileEntry();

                // The file name field width depends on the header version: 272 for eight byte
                // versions and 144 for two byte versions. Picking the wrong width misaligns every
                // entry after it.
                if (header.Version.IsEightByte()) {
                    entry.FileName = reader.ReadAndConvertString(EntryFileNameSizeEightByte);
                }
                else {
                    entry.FileName = reader.ReadAndConvertString(EntryFileNameSizeTwoByte);
                }

                // The entry is passed through a CommonHeader variable because a ref argument must
                // match the parameter type exactly; the call fills in the same object.
                CommonHeader commonHeader = entry;

                TrendFile.ReadCommonHeader(reader, ref commonHeader);

                entries.Add(entry);
            }

            // Entries are sorted by start time rather than kept in file order; OrderBy is stable,
            // so entries with equal start times keep their file order.
            return entries.OrderBy(a => a.StartTime).ToReadOnlyCollection();
        }
        #endregion
    }
}
