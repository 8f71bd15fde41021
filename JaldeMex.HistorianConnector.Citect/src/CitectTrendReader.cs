/*
 * Reads trend tag definitions and trend samples from a Citect runtime through a runtime tag reader
 * built from a connection string, and exposes them through ITrendReader. The constructor creates
 * the connection and parses the cluster filter but does not open it; Open and Close manage it, and
 * the read methods use that same connection. ReadTags browses trend tags per selected cluster,
 * DetermineStartTime searches backwards for the newest sample, and ReadData fetches a capped batch
 * and splits it at the end time. The cached connection state is refreshed on every State read,
 * which raises StateChanged when it differs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using JaldeMex.Collections.Generic;
using JaldeMex.Data.CitectClient;
using JaldeMex.Diagnostics;
using CitectResource = JaldeMex.HistorianConnector.Citect.Properties.Resource;

namespace JaldeMex.HistorianConnector.Citect
{
	public class CitectTrendReader : ITrendReader
	{
		private static readonly ILogger logger = LogManager.GetLogger(CitectResource.Logger_CitectTrendReaderClass);

		// Max # of samples to retrieve in single call
		private const int MaxTrendSamples = 3000;

		// Trend value qualities
		private const uint TrendSampleQualityMask = 0xf0;
		private const int TrendSampleQualityShift = 4;

		// Citect filters
		private const string CitectFilterAll = "*";
		/// <summary>
		/// Browse filter passed to the tag read; used only when allTags is false and the runtime
		/// version is at least 7.30.
		/// </summary>
		private const string CitectFilterHistorizeOnly = "HISTORIAN=1";

		// Version of Citect that the Historian flag is supported
		private static readonly Version citectVersionWithHistorianFlag = new Version(7, 30);
		/// <summary>
		/// Paired with a one-sample request in DetermineStartTime so that each searched window is
		/// condensed to its newest sample.
		/// </summary>
		private static readonly TrendDisplayMode findLastSampleDisplayMode = new TrendDisplayMode(
			TrendCondenseMethod.Newest,
			TrendStretchMethod.Step,
			0,
			false);

		private readonly ICitectConnectionFactory connectionFactory;
		private readonly IRuntimeTagReader citectConnection;
		private readonly IEnumerable<string> parsedClusters;
		private readonly bool allTags;
		/// <summary>
		/// Clusters whose tag read failed with ClusterNoServer or DataBrowseNoNextCluster; ReadTags
		/// skips them on later calls, and nothing here ever removes an entry.
		/// </summary>
		private List<string> clustersWithNoTrendServer = new List<string>();
		private bool disposed;
		/// <summary>
		/// Last state seen by the State getter; it changes only there.
		/// </summary>
		private ConnectionState state;

		public event EventHandler<ConnectionStateChangedEventArgs> StateChanged;

		public ConnectionState State
		{
			// Reading this property has side effects: it copies the connection's current state and
			// raises StateChanged on a change, so Open and Close can raise the event simply by
			// checking State.
			get
			{
				var prevState = this.state ;
				this.state = this.citectConnection.State ;

				// Raise change event
				if (this.state != prevState && this.StateChanged != null)
					this.StateChanged(this, new ReaderConnectionStateChangedEventArgs
					{
						OldState = prevState,
						NewState = this.state
					});

				return this.state;
			}
		}

		public CitectTrendReader(string connectionString, string clusterFilter ,  bool allTags)
		{
			this.allTags = allTags;
			this.connectionFactory = new CitectConnectionFactory(connectionString , logger) ;
			this.citectConnection = this.connectionFactory.CreateRuntimeTagReader() ;
			this.parsedClusters = ParseClusterFilter(clusterFilter);
			logger.LogTrace(CitectResource.Log_ParametersDuringCreation, GetType().Name, StringExtensions.CensorPasswordFromConnectionString(connectionString), clusterFilter);
		}

		/// <summary>
		/// Opening errors of the two caught types are logged and swallowed, so the caller learns of
		/// failure only through the false result; an already open connection is left as is.
		/// </summary>
		public bool Open()
		{
			logger.LogTrace(CitectResource.Log_OpenIn);

			// Open connection if not open already
			if (this.State != ConnectionState.Open)
			{
				logger.LogInfo(CitectResource.Log_OpeningConnection);

				try
				{
					this.citectConnection.Open();
				}
				catch (CitectException e)
				{
					logger.LogException(e, CitectResource.Exception_CitectException);
				}
				catch (Win32Exception e)
				{
					logger.LogException(e, CitectResource.Exception_Win32Exception);
				}
			}

			logger.LogTrace(CitectResource.Log_OpenOut, this.State == ConnectionState.Open);
			return (this.State == ConnectionState.Open);
		}

		public void Close()
		{
			logger.LogTrace(CitectResource.Log_CloseIn);

			// Close connection if open
			if (this.State == ConnectionState.Open)
			{
				logger.LogInfo(CitectResource.Log_ClosingConnection);

				try
				{
					this.citectConnection.Close();
				}
				catch (CitectException e)
				{
					// Close failures are only traced, so a failed close is silent at normal log
					// levels.
					logger.LogTrace(CitectResource.Exception_CitectExceptionAsArg, e.Message, e.ErrorCode);
				}
				catch (Win32Exception e)
				{
					logger.LogTrace(CitectResource.Exception_Win32ExceptionAsArg, e.Message, e.ErrorCode);
				}
			}

			logger.LogTrace(CitectResource.Log_CloseOut);
		}

		public IReadOnlyCollection<ITrendTag> ReadTags()
		{
			logger.LogTrace(CitectResource.Log_ReadTagsIn);

			// Use historize filter by default but give option for import all tags regardless so use star
			var historizeFilter = this.allTags ? CitectFilterAll : CitectFilterHistorizeOnly;
			// Holds the cluster being read so the catch block can record it; if FindActiveClusters
			// itself fails, the empty string is what gets recorded.
			var clusterToRetrieveTags = string.Empty;
			// Pre 7.3 versions don't support 'Historian' filter so read all the tags by default
			if (this.citectConnection.Version < citectVersionWithHistorianFlag)
				historizeFilter = CitectFilterAll;

			var tags = new List<CitectTrendTag>();
            try
            {
                var activeClusters = this.citectConnection.FindActiveClusters();
                // Narrows the parsed filter to clusters that exist and are active; a blank filter
                // means every active cluster.
                var clustersToRetrieveTags = ClustersToRetrieveTags(this.parsedClusters.ToList(), activeClusters);
                foreach (var cluster in clustersToRetrieveTags)
                {
                    if (!this.clustersWithNoTrendServer.Contains(cluster))
                    {
                        clusterToRetrieveTags = cluster;
                        tags.AddRange(this.citectConnection.BaseConnection.Read<CitectTrendTag>("Trend", historizeFilter, cluster));
                    }
                }
                logger.LogInfo(CitectResource.Log_CountTagsFound, tags.Count);

                if (tags.Count == 0)
                {
                    logger.LogWarning(CitectResource.Log_NoTagsFound);
                }
            }
            catch (CitectException e)
            {
                if (e.ErrorCode == CitectApiError.ClusterNoServer || e.ErrorCode == CitectApiError.DataBrowseNoNextCluster)
                {
                    // Any exception is still rethrown, so the whole ReadTags call fails and
                    // returns no tags; the recorded cluster is skipped only on the next call.
                    this.clustersWithNoTrendServer.Add(clusterToRetrieveTags);
                }
                
                logger.LogException(e, CitectResource.Exception_CitectExceptionAsArg, e.Message, e.ErrorCode);
                throw;
            }
            catch (Win32Exception e)
            {
                logger.LogException(e, CitectResource.Exception_Win32ExceptionAsArg,
                    e.Message, e.NativeErrorCode);
                throw;
            }

            // Do any tag type specific conversion
            foreach (var tag in tags)
            {
				// Convert trend tag name to Historian target name
				var targetName = tag.ToFullTagName();

				logger.LogTrace(CitectResource.Log_ConvertingTag, targetName);
				tag.SourceName = targetName;
				tag.TargetName = targetName;
				tag.DataType = TagDataType.Double;
			}

			logger.LogTrace(CitectResource.Log_ReadTagsOut, tags.Count);
			return tags;
		}

		/// <summary>
		/// Looks for the newest sample before now using windows that end now and double from six
		/// hours while shorter than 365 days: 6h, 12h, ... up to 6144h, eleven reads at most, after
		/// which now is returned.
		/// </summary>
		public DateTimeOffset DetermineStartTime(ITrendTag tag)
		{
			ThrowHelper.ThrowIfArgumentNull(tag, nameof(tag));

			logger.LogTrace(CitectResource.Log_DetermineStartTimeIn, tag.SourceName);

			// Start with last 6 hours, double period if not found
			var endTime = DateTimeOffset.Now;
			var period = TimeSpan.FromHours(6);
			DateTimeOffset? historianStartTime = null;
			while (!historianStartTime.HasValue && period < TimeSpan.FromDays(365))
			{
				try
				{
					var trendRecords = this.citectConnection.ReadTrendData(tag.Tag, tag.Cluster, endTime, period, 1, findLastSampleDisplayMode, TrendDataMode.FullTimestampPrecision);
					var trendRecord = trendRecords.FirstOrDefault();
					if (trendRecord != null)
					{

                        DateTimeOffset trendRecordTime = trendRecord.Time;
                        // A record stamped at or after now is not accepted, so the window doubles
                        // and the search goes on.
                        if (trendRecordTime.ToUniversalTime() < endTime.ToUniversalTime())
                        {
                            historianStartTime = trendRecord.Time;
                            // The loop condition now fails because a value was found, so this
                            // leaves the loop.
                            continue;
                        }
					}

					period = new TimeSpan(period.Ticks * 2);
				}
				catch (CitectException e)
				{
					logger.LogException(e, CitectResource.Exception_CitectExceptionAsArg, e.Message, e.ErrorCode);
					throw;
				}
				catch (Win32Exception e)
				{
					logger.LogException(e, CitectResource.Exception_Win32ExceptionAsArg, e.Message, e.NativeErrorCode);
					throw;
				}
			}

			if (!historianStartTime.HasValue)
				historianStartTime = endTime;

			logger.LogTrace(CitectResource.Log_DetermineStartTimeOut, tag.SourceName, historianStartTime);
			return historianStartTime.Value;
		}

		public TrendReadResult ReadData(ITrendTag tag, DateTimeOffset startTime, DateTimeOffset endTime)
		{
			ThrowHelper.ThrowIfArgumentNull(tag, nameof(tag));
			// A range whose end precedes its start is rejected; equal times are allowed and yield
			// no samples.
			ThrowHelper.ThrowIfArgumentOutOfRange(endTime < startTime, nameof(endTime));

			logger.LogTrace(CitectResource.Log_ReadDataIn, tag.SourceName, startTime, endTime);

			try
			{
				// At most MaxTrendSamples records come back, so a long range can need several
				// calls.
				var trendRecords = this.citectConnection.ReadTrendData(tag.Tag, tag.Cluster, startTime, endTime, MaxTrendSamples);
				var samples = trendRecords
					.Select(s => new TrendSample
					{
						Value = s.ValueAsDouble,
						StringValue = s.Value,
						Quality = ConvertTrendValueQualityToOpc(s.Quality),
						Timestamp = s.Time.ToOffset(this.citectConnection.TimeZone.GetUtcOffset(s.Time)),
					})
					.ToArray();

				// The earliest sample at or after endTime tells the caller where data continues
				// past the requested range.
				var nextSample = samples
					.Where(s => s.Timestamp >= endTime) // samples that are outside (after) the end time
					.OrderBy(s => s.Timestamp) // with the earliest timestamp first
					.FirstOrDefault();
				var result = new TrendReadResult
				(
					samples
						.Where(s => s.Timestamp >= startTime && s.Timestamp < endTime) // samples within the requested range
						.ToReadOnlyCollection(),
					moreDataInRequestedRange : (nextSample == null),
					nextSampleTime : nextSample?.Timestamp
				);

				logger.LogTrace(CitectResource.Log_ReadDataOut, tag.SourceName, result.Samples.Count, result.MoreDataInRequestRange, result.NextSampleTime);
				return result;
			}
			catch (CitectException e)
			{
				logger.LogException(e, CitectResource.Exception_CitectExceptionAsArg, e.Message, e.ErrorCode);
				throw;
			}
			catch (Win32Exception e)
			{
				logger.LogException(e, CitectResource.Exception_Win32ExceptionAsArg, e.Message, e.NativeErrorCode);
				throw;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Takes bits 4 to 7 of the Citect quality; only the value 1 maps to Good. Example: 0x1A
		/// gives (0x1A &amp; 0xF0) &gt;&gt; 4 = 1, Good; 0x2A gives 2, Bad.
		/// </summary>
		private static OpcQuality ConvertTrendValueQualityToOpc(uint quality)
		{
			var trendValueQuality = (quality & TrendSampleQualityMask) >> TrendSampleQualityShift;
			// keep it simpler to be less likely to cause issues in other historians
			if (trendValueQuality != 1) return OpcQuality.Bad;

			return OpcQuality.Good;
		}

		/// <summary>
		/// A blank filter yields one empty string, the marker for all active clusters. A comma list
		/// is trimmed, stripped of blanks and "*", and de-duplicated case-sensitively: "A, B,,A,*"
		/// gives A and B, while "*," gives an empty list and so no clusters. A single value without
		/// commas is returned untrimmed, even "*".
		/// </summary>
		private static IEnumerable<string> ParseClusterFilter(string clusterFilter)
        {
			if (string.IsNullOrWhiteSpace(clusterFilter)) return new[] { string.Empty };

			if (clusterFilter.Contains(","))
			{
				var split = clusterFilter.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

				return split
					.Select(cluster => cluster.Trim())
					.Where(cluster => !string.IsNullOrWhiteSpace(cluster) && cluster != "*")
					.Distinct()
					.ToList();
			}

			return new[] { clusterFilter };
		}

        private IReadOnlyCollection<string> ClustersToRetrieveTags(List<string> parsedClusters,
	        IReadOnlyCollection<string> availableClusters)
        {
	        List<string> clustersToUse = new List<string>();
	        // Only the lone empty-string marker selects all active clusters as reported by the
	        // runtime.
	        if (parsedClusters.Count == 1 && parsedClusters.Contains(string.Empty)) return availableClusters;
	        foreach (var cluster in parsedClusters)
	        {
		        // Named clusters match the active list case-insensitively but keep the casing
		        // typed in the filter; unknown names are logged as errors and known but inactive
		        // ones as warnings, and both are dropped.
		        if (string.IsNullOrEmpty(cluster) || availableClusters.Contains(cluster, StringComparer.OrdinalIgnoreCase))
		        {
			        if (string.IsNullOrEmpty(cluster) || this.citectConnection.IsClusterActive(cluster))
			        {
				        clustersToUse.Add(cluster);
			        } else logger.LogWarning(CitectResource.Log_ClusterIsUnavailable, cluster);
		        } else logger.LogError(CitectResource.Log_ClusterNotFound ,cluster);
	        }

	        return clustersToUse;
        }

		/// <summary>
		/// The disposed flag makes repeated calls do nothing; with disposing false no connection
		/// work is done and only the flag is set.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (this.disposed)
				return;

			if (disposing)
			{
				this.Close();

				if (this.citectConnection != null)
					this.citectConnection.Dispose();
			}

			this.disposed = true;
		}
	}
}
