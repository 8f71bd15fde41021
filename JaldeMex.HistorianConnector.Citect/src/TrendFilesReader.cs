/*
 * Reads Citect trend history from the folder named in a connection string and presents it as tags
 * and time-stamped samples. ReadTags scans the *.HST master files, caches each file's entries
 * under a key built from the cluster and file name, and takes units and scale from the header of
 * the first entry's data file. DetermineStartTime and ReadData look up that cache by the tag's
 * SourceName, so they find nothing until ReadTags has run after the latest Open, which clears the
 * cache. ReadData reads samples from every data file whose span overlaps the range and maps them
 * to OPC quality and local-offset timestamps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using JaldeMex.Diagnostics;
using JaldeMex.IO.Citect.Trends;

namespace JaldeMex.HistorianConnector.Citect
{
    /// <summary>
    ///     This class will read Citect Trend files.
    /// </summary>
    public class TrendFilesReader : ITrendReader
    {
        private static readonly ILogger logger = LogManager.GetLogger("vjcHist.CitectTrendFile");
        private readonly TrendFilesConnectionStringBuilder connectionStringBuilder;
        /// <summary>
        /// Cache keyed by GenerateTrendKey, holding each master file's entries. ReadTags fills it,
        /// Open clears it, and DetermineStartTime and ReadData only read it.
        /// </summary>
        private readonly IDictionary<string, TrendMasterFileEntry[]> trendFiles = new Dictionary<string, TrendMasterFileEntry[]>();

        /// <summary>
        /// Set once by Dispose(bool) so that later calls return early.
        /// </summary>
        private bool disposed;
        private ConnectionState state;

        /// <summary>
        ///     Initializes a new instance of the <see cref="TrendFilesReader" /> class.
        /// </summary>
        /// <param name="connectionString">Connection string to trend file folder</param>
        public TrendFilesReader(string connectionString)
        {
            connectionStringBuilder = new TrendFilesConnectionStringBuilder(connectionString);
            // Closed is the default value of the enum, so this assignment matches the field and
            // raises no StateChanged event.
            State = ConnectionState.Closed;
            logger.LogTrace(
                Properties.Resource.Log_TrendFilesParametersDuringCreation,
                connectionString);
        }

        /// <summary>
        ///     Status change event.
        /// </summary>
        public event EventHandler<ConnectionStateChangedEventArgs> StateChanged;

        /// <summary>
        ///     State of connection
        /// </summary>
        public ConnectionState State
        {
            get { return state; }
            set
            {
                // Only an actual change raises the event, so a second Close in a row notifies
                // nobody.
                if (state != value)
                {
                    var oldState = state;
                    state = value;

                    // Copying the delegate to a local means an unsubscribe between the null check
                    // and the call cannot leave a null handler to invoke.
                    var handler = StateChanged;
                    if (handler != null)
                    {
                        handler(this, new ReaderConnectionStateChangedEventArgs { OldState = oldState, NewState = state });
                    }
                }
            }
        }

        /// <inheritdoc />
        public bool Open()
        {
            logger.LogTrace(Properties.Resource.Log_OpenIn);

            // Open only checks that the folder exists. On failure it returns false and leaves
            // State as it was.
            if (Directory.Exists(connectionStringBuilder.Folder))
            {
                State = ConnectionState.Open;
                // Cached entries from an earlier ReadTags are dropped here, so ReadTags must run
                // again before data can be read.
                trendFiles.Clear();
                logger.LogTrace(Properties.Resource.Log_OpenOut, true);
                return true;
            }

            logger.LogTrace(Properties.Resource.Log_TrendFilesReader_OpenOutFailed);
            return false;
        }

        /// <inheritdoc />
        public void Close()
        {
            logger.LogTrace(Properties.Resource.Log_CloseIn);
            State = ConnectionState.Closed;
            logger.LogTrace(Properties.Resource.Log_CloseOut);
        }

        /// <inheritdoc />
        public IReadOnlyCollection<ITrendTag> ReadTags()
        {
            logger.LogTrace(Properties.Resource.Log_ReadTagsIn);
            // This local shadows the cache field, which is reached below through this.trendFiles.
            // State is not checked, so the scan runs whether or not Open succeeded.
            var trendFiles = Directory.GetFiles(connectionStringBuilder.Folder, "*.HST");

            var result = new List<ITrendTag>();

            foreach (var file in trendFiles)
            {
                var masterFileInfo = TrendMasterFile.Read(file);
                // These defaults stay in place when the master file has no entries or its first
                // data file cannot be found.
                var scaleLower = 0.0;
                var scaleUpper = 100.0;
                var unit = string.Empty;
                var trendKey = GenerateTrendKey(file);

                // Reading the same master file again replaces its cached entries, so repeated
                // ReadTags calls refresh the cache.
                if (!this.trendFiles.ContainsKey(trendKey))
                {
                    this.trendFiles.Add(trendKey, masterFileInfo.Entries.ToArray());
                }
                else
                {
                    this.trendFiles[trendKey] = masterFileInfo.Entries.ToArray();
                }

                var firstEntry = masterFileInfo.Entries.FirstOrDefault();
                if (firstEntry != null)
                {
                    unit = firstEntry.EngineeringUnits;
                    // Any directory stored in the entry is discarded and the file is looked up in
                    // the configured folder. For example, an entry naming C:\Old\TR1.000 resolves
                    // to Folder\TR1.000.
                    var fileName = Path.GetFileName(firstEntry.FileName);
                    if (fileName != null)
                    {
                        var filePath = Path.Combine(connectionStringBuilder.Folder, fileName);
                        if (File.Exists(filePath))
                        {
                            var fileDetails = TrendFile.ReadHeader(filePath);
                            scaleLower = fileDetails.EngineeringZeroScale;
                            scaleUpper = fileDetails.EngineeringFullScale;
                        }
                    }
                }

                // Tag is the bare file name, while SourceName and TargetName carry the
                // cluster-qualified key that the later lookups use.
                result.Add(
                    new TrendFileTag
                    {
                        Tag = Path.GetFileNameWithoutExtension(file),
                        Cluster = connectionStringBuilder.Cluster,
                        DataType = TagDataType.Float,
                        Description = "DescriptionTest",
                        SourceName = trendKey,
                        TargetName = trendKey,
                        EngineeringFullScale = scaleUpper,
                        EngineeringZeroScale = scaleLower,
                        EngineeringUnits = unit
                    });
            }

            // A folder with no *.HST files produces this warning and an empty list, not an
            // exception.
            if (result.Count == 0)
            {
                logger.LogWarning(Properties.Resource.Log_NoTagsFound);
            }

            logger.LogTrace(Properties.Resource.Log_ReadTagsOut, result.Count);
            return result;
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException"><paramref name="tag" /> was <c>null</c>.</exception>
        public DateTimeOffset DetermineStartTime(ITrendTag tag)
        {
            ThrowHelper.ThrowIfArgumentNull(tag, nameof(tag));

            logger.LogTrace(Properties.Resource.Log_DetermineStartTimeIn, tag.SourceName);

            // A tag missing from the cache, for example before ReadTags, gets the current UTC
            // time.
            if (!trendFiles.TryGetValue(tag.SourceName, out var trends))
            {
                var dateTime = DateTimeOffset.UtcNow;

                logger.LogTrace(Properties.Resource.Log_DetermineStartTimeOut, tag.SourceName, dateTime);
                return dateTime;
            }

            var firstSample = DateTimeOffset.UtcNow;
            // A master file with no entries also falls back to the current UTC time. Otherwise the
            // earliest entry StartTime is returned.
            if (trends.Any())
            {
                firstSample = trends.Min(s => s.StartTime);
            }

            logger.LogTrace(Properties.Resource.Log_DetermineStartTimeOut, tag.SourceName, firstSample);
            return firstSample;
        }

        /// <inheritdoc />
        /// <exception cref="ArgumentNullException"><paramref name="tag" /> was <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="endTime" /> was earlier than <paramref name="startTime" /></exception>
        public TrendReadResult ReadData(ITrendTag tag, DateTimeOffset startTime, DateTimeOffset endTime)
        {
            ThrowHelper.ThrowIfArgumentNull(tag, nameof(tag));
            // An equal start and end is accepted. Only an end before the start throws.
            ThrowHelper.ThrowIfArgumentOutOfRange(endTime < startTime, nameof(endTime));

            logger.LogTrace(Properties.Resource.Log_ReadDataIn, tag.SourceName, startTime, endTime);

            // An uncached tag yields an empty sample set, false, and the requested end time.
            if (!trendFiles.TryGetValue(tag.SourceName, out var trends))
            {
                logger.LogTrace(Properties.Resource.Log_ReadDataOut, tag.SourceName, 0, false, endTime);
                return new TrendReadResult(new TrendSample[0] , false, endTime);
            }

            // An entry is kept if it starts at or before endTime and ends strictly after
            // startTime. For a range of 10:00 to 11:00, an entry covering 09:00 to 10:00 is
            // excluded and one covering 11:00 to 12:00 is kept. Sorting by StartTime appends
            // samples in file order.
            var files = trends
                .Where(a => a.StartTime <= endTime && a.EndTime > startTime)
                .OrderBy(a => a.StartTime)
                .ToArray();

            // nothing found in range
            if (files.Length < 1)
            {
                logger.LogTrace(Properties.Resource.Log_ReadDataOut, tag.SourceName, 0, false, endTime);
                return new TrendReadResult(new TrendSample[0], false, endTime);
            }

            var result = new List<TrendSample>();
            foreach (var entry in files)
            {
                var fileName = Path.GetFileName(entry.FileName);
                if (fileName != null)
                {
                    var filePath = Path.Combine(connectionStringBuilder.Folder, fileName);
                    // Data files that are listed but absent are skipped without a log entry.
                    if (File.Exists(filePath))
                    {
                        // return samples in requested range
                        foreach (var sample in TrendFile.ReadSamplesInRange(filePath, startTime, endTime))
                        {
                            // StringValue uses the invariant culture, so the decimal separator is
                            // always a period. The timestamp is shifted to the local offset in
                            // force at that sample's instant, so samples on either side of a
                            // daylight-saving change get different offsets.
                            result.Add(new TrendSample
                            {
                                Value = sample.Value,
                                StringValue = sample.Value.ToString(CultureInfo.InvariantCulture),
                                Quality = ConvertTrendValueQualityToOpc(sample),
                                Timestamp = sample.EventTime.ToOffset(TimeZoneInfo.Local.GetUtcOffset(sample.EventTime))
                            });
                        }
                    }
                }
            }

            logger.LogTrace(Properties.Resource.Log_ReadDataOut, tag.SourceName, result.Count, false, endTime);

            // This call passes the same false flag and requested end time as the empty-result
            // paths.
            return new TrendReadResult(result, false, endTime);
        }

        /// <summary>
        ///     Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) closes the reader, which moves State to Closed.
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A sample flagged Gated or NotAvailable maps to Bad. Every other sample maps to Good.
        /// </summary>
        private static OpcQuality ConvertTrendValueQualityToOpc(JaldeMex.IO.Citect.Trends.TrendSample sample)
        {
            if (sample.Gated || sample.NotAvailable)
            {
                return OpcQuality.Bad;
            }

            return OpcQuality.Good;
        }

        /// <summary>
        /// With cluster C1 and file ...\TANK.HST the key is C1.TANK. A blank or whitespace cluster
        /// gives just TANK.
        /// </summary>
        private string GenerateTrendKey(string file)
        {
            return string.IsNullOrWhiteSpace(connectionStringBuilder.Cluster)
                ? Path.GetFileNameWithoutExtension(file)
                : string.Format(CultureInfo.InvariantCulture, "{0}.{1}", connectionStringBuilder.Cluster,
                    Path.GetFileNameWithoutExtension(file));
        }

        /// <summary>
        ///     Allows freeing unmanaged and if requested managed resources.
        /// </summary>
        /// <param name="disposing">Free managed resources as well.</param>
        private void Dispose(bool disposing)
        {
            // A repeated Dispose returns here, so Close is not called again.
            if (disposed)
            {
                return;
            }

            // Close runs only when disposing is true. With false, the call just marks the instance
            // disposed.
            if (disposing)
            {
                Close();
            }

            disposed = true;
        }
    }
}
