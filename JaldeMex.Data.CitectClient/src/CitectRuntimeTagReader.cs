namespace JaldeMex.Data.CitectClient
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using Collections.Generic;
    using Properties;

    /// <summary>
    /// Provides access to run-time tags on a CitectSCADA machine.
    /// </summary>
    [SuppressMessage(
        "Microsoft.Design",
        "CA1063:ImplementIDisposableCorrectly",
        Justification = "Base class implements IDisposable correctly.")]
    public class CitectRuntimeTagReader : CitectReaderBase, IRuntimeTagReader
    {
        internal CitectRuntimeTagReader(ICitectConnectionFactory factory)
            : base(factory)
        {
        }

        /// <summary>
        /// Retrieves a collection of all built-in run-time tags (Tag) and extended run-time tags (Tagi).
        /// </summary>
        /// 
        /// <returns>
        /// A read-only collection of all built-in run-time tags (Tag) and extended run-time tags (Tagi).
        /// </returns>
        /// 
        /// <exception cref="ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        /// <exception cref="CitectException">
        /// An error condition was returned by the CitectSCADA server.
        /// </exception>
        public IReadOnlyCollection<BasicTag> ReadTags()
        {
            return ReadTags(string.Empty, string.Empty);
        }

        /// <summary>
        /// Retrieves a collection of the built-in run-time tags (Tag) and extended run-time tags (Tagi) for the specified cluster.
        /// </summary>
        /// 
        /// <param name="cluster">
        /// The optional cluster to get the run-time tags for.
        /// </param>
        /// 
        /// <returns>
        /// A read-only collection of the built-in run-time tags (Tag) and extended run-time tags (Tagi) for the specified cluster.
        /// </returns>
        /// 
        /// <exception cref="ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        /// <exception cref="CitectException">
        /// An error condition was returned by the CitectSCADA server.
        /// </exception>
        public IReadOnlyCollection<BasicTag> ReadTags(string cluster)
        {
            return ReadTags(string.Empty, cluster);
        }

        /// <summary>
        /// Retrieves a collection of the built-in run-time tags (Tag) and extended run-time tags (Tagi) for the specified filter and cluster. 
        /// </summary>
        /// 
        /// <remarks>
        /// This method supports the following filter syntax:
        /// <br/>
        /// &quot;*Station2.Wax&quot; - returns run-time tags Station2.Wax and Station2.Waxy. <br/>
        /// &quot;Station*.Wax&quot; - returns run-time tags Station2.Wax, Station3.Wax and Station.Waxy. <br/>
        /// &quot;Station2.*&quot; - returns all run-time tags starting with Station2.Wax.
        /// </remarks>
        ///
        /// <param name="filter">
        /// The filter. 
        /// </param>
        /// <param name="cluster">
        /// The optional cluster to get the run-time tags for.
        /// </param>
        /// 
        /// <returns>
        /// A read-only collection of the built-in run-time tags (Tag) and extended run-time tags (Tagi) for the specified filter and cluster. 
        /// </returns>
        /// 
        /// <exception cref="NotImplementedException">
        /// This method is not supported by the OPC Server.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        /// <exception cref="CitectException">
        /// An error condition was returned by the CitectSCADA server.
        /// </exception>
        public IReadOnlyCollection<BasicTag> ReadTags(string filter, string cluster)
        {
            // A null cluster is normalised to an empty string so that the query always receives a
            // string.
            return Read<BasicTag>(CitectTables.Tag, filter, cluster ?? string.Empty);
        }

        /// <summary>
        /// Perform a read from a run-time tag or a list of run-time tags. The items to be read are specified by a representative path. 
        /// </summary>
        /// 
        /// <param name="tag">
        /// The tag name to read.
        /// </param>
        /// 
        /// <returns>
        /// The items retrieved. 
        /// </returns>
        /// 
        /// <exception cref="ArgumentNullException">
        /// <paramref name="tag"/> is null, empty string or contains white space.
        /// </exception>
        /// <exception cref="NotImplementedException">
        /// This method is not supported by the OPC Server.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// The object has been disposed. 
        /// </exception>
        /// <exception cref="CitectException">
        /// An error condition was returned by the CitectSCADA server.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// There are blank lines in the result buffer immediately following the real result.
        /// </exception>
        public string ReadTag(string tag)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(tag, "tag");

            return BaseConnection.ReadTag(tag);
        }

        /// <summary>
        /// Write to a run-time tag or a list of run-time tags.
        /// </summary>
        /// 
        /// <param name="tag">
        /// The tag to write the value to.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// 
        /// <exception cref="ArgumentNullException">
        /// <paramref name="tag"/> is null, empty string or contains white space.
        /// </exception>
        /// <exception cref="NotImplementedException">
        /// This method is not supported by the OPC Server.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// The object has been disposed. 
        /// </exception>
        /// <exception cref="CitectException">
        /// An error condition was returned by the CitectSCADA server.
        /// </exception>
        public void WriteTag(string tag, string value)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(tag, "tag");

            BaseConnection.WriteTag(tag, value);
        }

        /// <summary>
        /// Retrieves a collection of all built-in trend tags (TrendTag) and extended trend tags (TrendTagi).
        /// </summary>
        /// 
        /// <returns>
        /// A read-only collection of all built-in trend tags (TrendTag) and extended trend tags (TrendTagi).
        /// </returns>
        /// 
        /// <exception cref="NotImplementedException">
        /// This method is not supported by the OPC Server.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        /// <exception cref="CitectException">
        /// An error condition was returned by the CitectSCADA server.
        /// </exception>
        public IReadOnlyCollection<BasicTag> ReadTrendTags()
        {
            return ReadTrendTags(string.Empty, string.Empty);
        }

        /// <summary>
        /// Retrieves a collection of all built-in trend tags (TrendTag) and extended trend tags (TrendTagi)
        /// for the specified cluster.
        /// </summary>
        /// 
        /// <param name="cluster">
        /// The optional cluster to get the tags for. 
        /// </param>
        /// 
        /// <returns>
        /// A read-only collection of all built-in trend tags (TrendTag) and extended trend tags (TrendTagi) 
        /// for the specified cluster.
        /// </returns>
        /// 
        /// <exception cref="NotImplementedException">
        /// This method is not supported by the OPC Server.
        /// </exception>
        /// 
        /// <exception cref="ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        /// <exception cref="CitectException">
        /// An error condition was returned by the CitectSCADA server.
        /// </exception>
        public IReadOnlyCollection<BasicTag> ReadTrendTags(string cluster)
        {
            return ReadTrendTags(string.Empty, cluster);
        }

        /// <summary>
        /// Retrieves a collection of all built-in trend tags (TrendTag) and extended trend tags (TrendTagi) 
        /// matching the specified filter and cluster.
        /// </summary>
        /// 
        /// <remarks>
        /// This method supports the following filter syntax:
        /// <br/>
        /// &quot;*Station2.Wax&quot; - returns built-in trend tags (TrendTag) and extended trend tags (TrendTagi) 
        /// Station2.Wax and Station2.Waxy. <br/>
        /// &quot;Station*.Wax&quot; - returns built-in trend tags (TrendTag) and extended trend tags (TrendTagi) 
        /// Station2.Wax, Station3.Wax and Station.Waxy. <br/>
        /// &quot;Station2.*&quot; - returns all built-in trend tags (TrendTag) and extended trend tags (TrendTagi) 
        /// starting with Station2.Wax.
        /// </remarks>
        ///
        /// <param name="filter">
        /// The filter. 
        /// </param>
        /// <param name="cluster">
        /// The optional cluster to get the tags for.
        /// </param>
        /// 
        /// <returns>
        /// A read-only collection of all built-in trend tags (TrendTag) and extended trend tags (TrendTagi) 
        /// matching the specified filter and cluster.
        /// </returns>
        /// 
        /// <exception cref="NotImplementedException">
        /// This method is not supported by the OPC Server.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        /// <exception cref="CitectException">
        /// An error condition was returned by the CitectSCADA server.
        /// </exception>
        public IReadOnlyCollection<BasicTag> ReadTrendTags(string filter, string cluster)
        {
            // Trend tags are read from the "Trend" table, while run-time tags use "Tag"; the
            // filter is passed through unchanged.
            return Read<BasicTag>(CitectTables.Trend, filter, cluster ?? string.Empty);
        }

        /// <summary>
        /// Retrieves a read-only collection of processed trend data for a specified built-in trend tag (TrendTag) 
        /// or extended trend tag (TrendTagi).
        /// </summary>
        /// 
        /// <param name="tag">
        /// The tag name to read the specified trend tag. 
        /// </param>
        /// <param name="cluster">
        /// The optional cluster to read the specified trend tag value from. 
        /// </param>
        /// <param name="startTime">
        /// The start date and time in UTC format. 
        /// </param>
        /// <param name="endTime">
        /// The end date and time in UTC format to read from. 
        /// </param>
        /// <param name="sampleCount">
        /// The number of values to retrieve between the date ranges. 
        /// </param>
        /// 
        /// <returns>
        /// A read-only collection of processed trend data for a specified built-in trend tag (TrendTag) 
        /// or extended trend tag (TrendTagi).
        /// </returns>
        /// 
        /// <exception cref="ArgumentNullException">
        /// <paramref name="tag"/> is null, empty string or contains white space.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="endTime"/> is equal to or less than <paramref name="startTime"/>. 
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="startTime"/> is less than <see cref="DateTimeOffset.UnixEpoch"/>.
        /// -- OR --
        /// <paramref name="sampleCount"/> is less than 1.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        /// <exception cref="CitectException">
        /// An error condition was returned by the CitectSCADA server.
        /// </exception>
        public IReadOnlyCollection<TrendRecord> ReadTrendData(string tag, string cluster, DateTimeOffset startTime, DateTimeOffset endTime, int sampleCount)
        {
            // The order of checks decides which exception a caller sees when several arguments are
            // invalid: the time range is checked before the epoch bound and the count.
            ThrowHelper.ThrowArgumentException(endTime <= startTime, "endTime", Resource.Exception_EndTimeBeforeStartTime);
            ThrowHelper.ThrowIfArgumentOutOfRange(startTime < DateTimeConverter.EpochTime, "startTime");
            ThrowHelper.ThrowIfArgumentOutOfRange(sampleCount < 1, "sampleCount");

            // The range is split into sampleCount equal steps using integer tick division, so any
            // remainder is dropped. For example, a one-hour range with 4 samples gives a period of
            // 15 minutes.
            var period = new TimeSpan((endTime.Ticks - startTime.Ticks) / sampleCount);

            // One extra sample is requested because the query counts back from endTime, so 4 steps
            // need 5 points to cover both ends of the range. Raw-only data with full timestamp
            // precision is fixed for this overload.
            var query = CreateTrnQuery(
                tag,
                cluster,
                endTime,
                period,
                sampleCount + 1,
                TrendDisplayMode.RawDataOnly,
                TrendDataMode.FullTimestampPrecision);

            // Records stamped after endTime are discarded later, so the extra sample never reaches
            // past the requested range.
            return InternalReadTrendData(query, cluster, endTime);
        }

        /// <summary>
        /// Retrieves a read-only collection of processed trend data for a specified built-in trend tag (TrendTag) 
        /// or extended trend tag (TrendTagi).
        /// </summary>
        /// 
        /// <remarks>
        /// The trend tags available for use are defined in the Citect.ini file.  
        /// In the [Trend] section of the Citect.ini file there will be entries like this: 
        /// <para>
        /// [Trend]
        /// </para>
        /// <para>
        /// TagSamples=Page;  
        /// </para>
        /// <para>
        /// Page=5000,zscil/Trends/page.trn,
        /// </para>
        /// <para>
        /// RAM=1000,zscil/Trends/ram.trn,
        /// </para>
        /// <para>
        /// DB=400000,zscil/Trends/db.trn,
        /// </para>
        /// <para>
        /// Purge=7
        /// </para>
        /// <para>
        /// Upload=14400,1
        /// </para>
        /// <para>
        /// AutoCreate=1
        /// </para>
        /// </remarks>
        /// 
        /// <param name="tag">
        /// The tag name to read the specified trend tag. 
        /// </param>
        /// <param name="cluster">
        /// The optional cluster to read the specified trend tag value from. 
        /// </param>
        /// <param name="endTime">
        /// The end date and time in UTC format to read from. 
        /// </param>
        /// <param name="period">
        /// The period to retrieve values between. 
        /// </param>
        /// <param name="sampleCount">
        /// The number of values to retrieve between the date ranges. 
        /// </param>
        /// <param name="displayMode">
        /// The display mode.
        /// </param>
        /// <param name="dataMode">
        /// The Data mode.
        /// </param>
        /// 
        /// <returns>
        /// A read-only collection of processed trend data for a specified built-in trend tag (TrendTag) 
        /// or extended trend tag (TrendTagi).
        /// </returns>
        /// 
        /// <exception cref="ArgumentException">
        /// <paramref name="displayMode"/> is not defined. 
        /// -- OR -- 
        /// <paramref name="dataMode"/> is not defined.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="tag"/> is null, empty string or contains white space.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="endTime"/> is less than <see cref="DateTimeOffset.UnixEpoch"/>. 
        /// -- OR --
        /// <paramref name="sampleCount"/> is less than 1. 
        /// -- OR --
        /// <paramref name="period"/> total seconds are less then or equal to zero (0). 
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        /// <exception cref="CitectException">
        /// An error condition was returned by the CitectSCADA server.
        /// </exception>
        public IReadOnlyCollection<TrendRecord> ReadTrendData(
            string tag,
            string cluster,
            DateTimeOffset endTime,
            TimeSpan period,
            int sampleCount,
            TrendDisplayMode displayMode,
            TrendDataMode dataMode)
        {
            var query = CreateTrnQuery(
                tag,
                cluster,
                endTime,
                period,
                sampleCount,
                displayMode,
                dataMode);

            return InternalReadTrendData(query, cluster, endTime);
        }

        /// <summary>
        /// Retrieves a read-only collection of processed trend data for a specified built-in trend tag (TrendTag) 
        /// or extended trend tag (TrendTagi).
        /// </summary>
        /// 
        /// <remarks>
        /// The trend tags available for use are defined in the Citect.ini file.  
        /// In the [Trend] section of the Citect.ini file there will be entries like this: 
        /// <para>
        /// [Trend]
        /// </para>
        /// <para>
        /// TagSamples=Page;  
        /// </para>
        /// <para>
        /// Page=5000,zscil/Trends/page.trn,
        /// </para>
        /// <para>
        /// RAM=1000,zscil/Trends/ram.trn,
        /// </para>
        /// <para>
        /// DB=400000,zscil/Trends/db.trn,
        /// </para>
        /// <para>
        /// Purge=7
        /// </para>
        /// <para>
        /// Upload=14400,1
        /// </para>
        /// <para>
        /// AutoCreate=1
        /// </para>
        /// <para>
        /// If title length is between 19 and 24 then logging mode can be used.
        /// </para>
        /// <para>
        /// example:
        /// </para>
        /// <para>
        /// [Trend]
        /// </para>
        /// <para>
        /// Title=Log_1s,log/testLog1S.trn,
        /// </para>
        /// <para>
        /// Title=Log_1m,log/test1M.trn,
        /// </para>
        /// </remarks>
        /// 
        /// <param name="tag">
        /// The tag name to read the specified trend tag. 
        /// </param>
        /// <param name="cluster">
        /// The optional cluster to read the specified trend tag value from. 
        /// </param>
        /// <param name="endTime">
        /// The end date and time in UTC format to read from. 
        /// </param>
        /// <param name="period">
        /// The period to retrieve values between. 
        /// </param>
        /// <param name="sampleCount">
        /// The number of values to retrieve between the date ranges. 
        /// </param>
        /// <param name="displayMode">
        /// The display mode.
        /// </param>
        /// <param name="dataMode">
        /// The Data mode.
        /// </param>
        /// <param name="instantTrend">
        /// Gets or sets a value indicating whether log (historical) data is to be read from the magnetic media (false) or the buffer memory (true). 
        /// </param>
        /// <param name="samplePeriod">
        /// The sample period ( <see cref="TimeSpan"/>) of the Citect log source specified in the Citect.ini file.
        /// </param>
        /// 
        /// <returns>
        /// A read-only collection of processed trend data for a specified built-in trend tag (TrendTag) 
        /// or extended trend tag (TrendTagi).
        /// </returns>
        /// 
        /// <exception cref="ArgumentException">
        /// <paramref name="displayMode"/> is not defined. 
        /// -- OR --
        /// <paramref name="dataMode"/> is not defined.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="tag"/> is null, empty string or contains white space.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="endTime"/> is less than <see cref="DateTimeOffset.UnixEpoch"/>. 
        /// -- OR --
        /// <paramref name="sampleCount"/> is less than 1. 
        /// -- OR --
        /// <paramref name="period"/> total seconds are less then or equal to zero (0). 
        /// -- OR --
        /// <paramref name="samplePeriod"/> total milliseconds are less than one (1).  
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        /// <exception cref="CitectException">
        /// An error condition was returned by the CitectSCADA server.
        /// </exception>
        public IReadOnlyCollection<TrendRecord> ReadTrendData(
            string tag, 
            string cluster, 
            DateTimeOffset endTime, 
            TimeSpan period,
            int sampleCount,
            TrendDisplayMode displayMode, 
            TrendDataMode dataMode, 
            bool instantTrend, 
            TimeSpan samplePeriod)
        {
            var query = CreateTrnQuery(
                tag, 
                cluster, 
                endTime, 
                period, 
                sampleCount, 
                displayMode, 
                dataMode,
                instantTrend,
                samplePeriod);

            return InternalReadTrendData(query, cluster, endTime);
        }

        /// <summary>
        /// Creates a formatted trend query without log source settings which can be passed to the ReadTrendData overloads. 
        /// </summary>
        /// 
        /// <param name="tag">
        /// The tag name to read the specified trend tag. 
        /// </param>
        /// <param name="cluster">
        /// The optional cluster to read the specified trend tag value from. 
        /// </param>
        /// <param name="endTime">
        /// The end date and time in UTC format to read from. 
        /// </param>
        /// <param name="period">
        /// The period to retrieve values between. 
        /// </param>
        /// <param name="sampleCount">
        /// The number of values to retrieve between the date ranges. 
        /// </param>
        /// <param name="displayMode">
        /// The display mode.
        /// </param>
        /// <param name="dataMode">
        /// The Data mode.
        /// </param>
        /// 
        /// <returns>
        /// A formatted trend query which can be passed to the ReadTrendData overload. 
        /// </returns>
        private static string CreateTrnQuery(
            string tag,
            string cluster,
            DateTimeOffset endTime,
            TimeSpan period,
            int sampleCount,
            TrendDisplayMode displayMode,
            TrendDataMode dataMode)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(tag, "tag");
            ThrowHelper.ThrowIfArgumentOutOfRange(sampleCount < 1, "sampleCount");
            ThrowHelper.ThrowIfArgumentOutOfRange(endTime < DateTimeConverter.EpochTime, "endTime");
            // The period is sent in seconds, so it must be positive; fractional seconds are kept
            // because TotalSeconds is a double.
            ThrowHelper.ThrowIfArgumentOutOfRange(period.TotalSeconds <= 0, "period");

            const string TrendQueryFormatString = "TRNQUERY,{0},{1},{2},{3},{4},{5},{6}";

            // The invariant culture keeps the decimal point in the fractional period as '.',
            // whatever the current thread culture is, so the server can parse the comma-separated
            // fields.
            return string.Format(
                CultureInfo.InvariantCulture,
                TrendQueryFormatString,
                DateTimeConverter.ToSecondsSince1970(endTime.ToUniversalTime()),
                endTime.Millisecond,
                period.TotalSeconds,
                sampleCount,
                TagBaseExtensions.ToFullTagName(cluster, tag),
                displayMode.ToUInt32(),
                dataMode == TrendDataMode.FullTimestampPrecision ? 1 : 0);
        }

        /// <summary>
        /// Creates a formatted trend query which can be passed to the ReadTrendData overloads. 
        /// </summary>
        /// 
        /// <param name="tag">
        /// The tag name to read the specified trend tag. 
        /// </param>
        /// <param name="cluster">
        /// The optional cluster to read the specified trend tag value from. 
        /// </param>
        /// <param name="endTime">
        /// The end date and time in UTC format to read from. 
        /// </param>
        /// <param name="period">
        /// The period to retrieve values between. 
        /// </param>
        /// <param name="sampleCount">
        /// The number of values to retrieve between the date ranges. 
        /// </param>
        /// <param name="displayMode">
        /// The display mode.
        /// </param>
        /// <param name="dataMode">
        /// The Data mode.
        /// </param>
        /// <param name="instantTrend">
        /// When set to false the Log (historical) data is read from the magnetic media, when set to true the log (historical) data 
        /// is read from the buffer memory.  
        /// </param>
        /// <param name="samplePeriod">
        /// The sample period ( <see cref="TimeSpan"/>) of the Citect log source specified in the Citect.ini file.
        /// </param>
        /// 
        /// <returns>
        /// A formatted trend query which can be passed to the ReadTrendData overload. 
        /// </returns>
        /// 
        /// <exception cref="ArgumentNullException">
        /// <paramref name="tag"/> is null, empty string or contains white space.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="endTime"/> is less than <see cref="DateTimeOffset.UnixEpoch"/>. 
        /// -- OR --
        /// <paramref name="sampleCount"/> is less than 1. 
        /// -- OR --
        /// <paramref name="period"/> total seconds are less then or equal to zero (0). 
        /// -- OR --
        /// <paramref name="samplePeriod"/> total milliseconds are less than one (1).  
        /// </exception>
        private static string CreateTrnQuery(
            string tag, 
            string cluster, 
            DateTimeOffset endTime, 
            TimeSpan period, 
            int sampleCount,
            TrendDisplayMode displayMode, 
            TrendDataMode dataMode, 
            bool instantTrend,
            TimeSpan samplePeriod)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(tag, "tag");
            ThrowHelper.ThrowIfArgumentOutOfRange(sampleCount < 1, "sampleCount");
            ThrowHelper.ThrowIfArgumentOutOfRange(endTime < DateTimeConverter.EpochTime, "endTime");
            ThrowHelper.ThrowIfArgumentOutOfRange(period.TotalSeconds <= 0, "period");
            // The sample period is sent as whole milliseconds, so anything below one millisecond
            // would floor to zero.
            ThrowHelper.ThrowIfArgumentOutOfRange(samplePeriod.TotalMilliseconds < 1, "samplePeriod");

            const string TrendQueryFormatString = "TRNQUERY,{0},{1},{2},{3},{4},{5},{6},{7},{8}";

            // The argument order must match the placeholder positions in the format string; the
            // server parses the fields by position.
            var args = new object[]
                           {
                               // {0} number of seconds since 1970.
                               DateTimeConverter.ToSecondsSince1970(endTime.ToUniversalTime()),

                               // {1} The millisecond part of the end time.
                               endTime.Millisecond,

                               // {2} The time interval between samples in seconds.
                               period.TotalSeconds,

                               // {3} The number of steps required for the trend to display.
                               sampleCount,

                               // {4} The full run-time tag name of a trend tag as a string. The tag name
                               //      must be specified in cluster:tag format.
                               TagBaseExtensions.ToFullTagName(cluster, tag), 

                               // {5} The display mode to use. 
                               displayMode.ToUInt32(),

                               // {6} The data mode to use. (Inverse)
                               dataMode == TrendDataMode.FullTimestampPrecision ? 1 : 0, 

                               // {7} Gets a value indicating whether log (historical) data is to be read from the magnetic media (false) 
                               //      or the buffer memory (true).   
                               instantTrend ? 1 : 0,

                               // {8} The sample period in milliseconds of the Citect log source specified in the Citect.ini file. 
                               (long)Math.Floor(samplePeriod.TotalMilliseconds)
                           };

            return string.Format(CultureInfo.InvariantCulture, TrendQueryFormatString, args);
        }

        /// <summary>
        /// Retrieves a read-only collection of processed trend data for a specified built-in trend tag (TrendTag) 
        /// or extended trend tag (TrendTagi).
        /// </summary>
        /// 
        /// <param name="query">
        /// The query string to extra the trend tags from. 
        /// </param>
        /// <param name="cluster">
        /// The cluster to read the tag values from.
        /// </param>
        /// <param name="endTime">
        /// End date and time of values to retrieve. 
        /// </param>
        /// 
        /// <returns>
        /// A read-only collection of processed trend data for a specified built-in trend tag (TrendTag) 
        /// or extended trend tag (TrendTagi).
        /// </returns>
        /// 
        /// <exception cref="ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        /// <exception cref="CitectException">
        /// An error condition was returned by the CitectSCADA server.
        /// </exception>
        private IReadOnlyCollection<TrendRecord> InternalReadTrendData(string query, string cluster, DateTimeOffset endTime)
        {
            // Converting to UTC first keeps the comparison below consistent with record times,
            // whatever the caller's offset.
            endTime = endTime.ToUniversalTime();
            var records = Read<TrendRecord>(query, string.Empty, cluster).Where(t => t.Time <= endTime).ToArray();

            foreach (var record in records)
            {
                // A blank value is stored as NaN, like text that does not parse, so a missing
                // sample is not taken for a true zero.
                var value = double.NaN;
                // The value is parsed with the reader's Culture, while the query itself was built
                // with the invariant culture. Text that does not parse becomes NaN, so a bad
                // sample does not stop the whole read.
                if (!string.IsNullOrWhiteSpace(record.Value) && 
                    !double.TryParse(
                        record.Value,
                        NumberStyles.AllowThousands | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingWhite | NumberStyles.AllowExponent,
                        Culture,
                        out value))
                {
                    value = double.NaN;                    
                }

                // The records are changed in place; this relies on ToArray having already
                // materialised them, so the numeric value is kept.
                record.ValueAsDouble = value;
            }

            // Sorting by time gives callers ascending order whatever order the server returned;
            // records with equal times keep their relative order because OrderBy is stable.
            return records.OrderBy(t => t.Time).ToReadOnlyCollection();
        }

        /// <summary>
        /// Creates a new <see cref="List"/> to which database queries can be issued.
        /// </summary>
        /// 
        /// <param name="mode">
        /// The creation mode for the list. 
        /// </param>
        /// 
        /// <returns>
        /// A new <see cref="List"/>.
        /// </returns>
        /// 
        /// <exception cref="NotImplementedException">
        /// This method is not supported by the OPC Server.
        /// </exception>
        /// <exception cref="ObjectDisposedException">
        /// The object has been disposed.
        /// </exception>
        /// <exception cref="CitectException">
        /// An error condition was returned by the CitectSCADA server.
        /// </exception>
        public ICitectList CreateList(ListCreationMode mode)
        {
            // The list shares this reader's connection, so disposing the reader affects any list
            // created here.
            return new CitectList(BaseConnection, mode);
        }
    }
}
