/*
 * Creates historian tags and writes trend samples to them over the connection held by the base
 * writer. Open must succeed first: it rejects servers older than 11.5.4001.0, then replaces the
 * constructor's defaults (local time zone, 24-hour blocks) with the historian's own time zone and
 * block size, which CalculateWindowBlockStartTime uses. Tags are added with AddOrUpdateTag, which
 * normally answers Pending, and are polled with GetTagStatus until they report a key. Samples go
 * out either in bulk through a value list that is sent when it fills, or one at a time as streamed
 * values that stop at the first failure.
 */
using ArchestrA;
using JaldeMex.HistorianConnector.Wonderware.Properties;
using JaldeMex.Diagnostics;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace JaldeMex.HistorianConnector.Wonderware
{
    public class WonderwareTrendWriter : WonderwareWriterBase, ITrendWriter
    {
        private const string SqlGetHoursPerBlock = "SELECT Value FROM SystemParameter WHERE Name='HoursPerBlock'";
        private const string SqlGetHistorianVersion = "SELECT Value FROM SystemParameter WHERE Name='HistorianVersion'";
        private const int NumRetriesOnConnectionError = 3;

        private static readonly ILogger logger = LogManager.GetLogger("vjcHist.WonderwareWriter");
        private static readonly Version minSupportedVersion = new System.Version(11, 5, 4001, 0);
        /// <summary>
        /// Time zone used to align write blocks. It stays local until Open reads the historian's
        /// zone, and stays local if that read fails.
        /// </summary>
        private TimeZoneInfo timeZoneInfo;
        /// <summary>
        /// Block length in whole hours. The constructor sets it through SetWriteBlockTimeSpan,
        /// which never leaves it below 1, so the division in CalculateWindowBlockStartTime cannot
        /// hit zero.
        /// </summary>
        private int hoursPerBlock = 0;
        public WonderwareTrendWriter(string connectionString) : base(connectionString)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(connectionString, nameof(connectionString));

            // A full day is used until Open can read the historian's own block size.
            SetWriteBlockTimeSpan(24);
            timeZoneInfo = TimeZoneInfo.Local;

            logger.LogTrace(Resource.Log_ConnectionStringDuringCreation,
                this.GetType().Name,
                connectionString.CensorPasswordFromConnectionString());
        }

        public TimeSpan WriteBlockTimeSpan { get; private set; }

        public bool Open()
        {
            logger.LogTrace(Resource.Log_OpenIn);
            var opened = Open(false);

            if (opened)
            {
                var historianVersion = GetHistorianVersion();
                if (historianVersion < minSupportedVersion)
                {
                    logger.LogError(Resource.Log_UnsupportedHistorianVersion, historianVersion, minSupportedVersion);
                    Close();
                    return false;
                }

                // Time zone and block size are read only after the version check passes. If either
                // read fails, local time or 24 hours is used and Open still succeeds.
                ReadHistorianBlockInformation();
                return true;
            }

            return false;
        }

        public bool WriteBulkSamples(IConnectorTrendTag tag, IEnumerable<TrendSample> samples)
        {
            ThrowHelper.ThrowIfArgumentNull(tag, nameof(tag));
            ThrowHelper.ThrowIfArgumentNull(samples, nameof(samples));

            // Null samples are dropped and the rest materialized once, so the logged count and the
            // loop see the same set.
            var trendSamples = samples.Where(v => v != null).ToArray();
            logger.LogTrace(Resource.Log_WriteBulkTrendSamplesIn, tag.TargetName, trendSamples.Length);
            if (State != ConnectionState.Open)
            {
                logger.LogTrace(Resource.Log_WriteBulkTrendSamplesOut);
                return false;
            }

            // Storable values accumulate in this list and are sent in batches rather than one call
            // per sample.
            var histSamples = Historian.CreateHistorianDataValueList(HistorianDataCategory.Storable);
            if (histSamples == null)
            {
                logger.LogError(Resource.Log_TrendErrorCreatingCollection);
                logger.LogTrace(Resource.Log_WriteBulkTrendSamplesOut);
                return false;
            }

            // One value object is reused: key and type are set once, and value, quality and UTC
            // time are overwritten for each sample before it is added.
            var dvh = new HistorianDataValue();
            dvh.TagKey = tag.TargetKey;
            dvh.DataValueType = ConvertDataType(tag.DataType);

            int sampleCount = 0;
            HistorianAccessError error;

            foreach (var ts in trendSamples)
            {
                dvh.Value = ts.Value;
                dvh.OpcQuality = (uint)ts.Quality;
                dvh.StartDateTime = ts.Timestamp.UtcDateTime;

                if (!histSamples.Add(dvh, out error))
                {
                    // Only the HistorianDesktopIO error with code 0xB0 is treated as a full list:
                    // the list is sent and the same sample added again. Any other Add error aborts
                    // with false.
                    if (error.ErrorType != HistorianAccessError.ErrorTypeValue.HistorianDesktopIO || error.ErrorCode != 0xB0)
                    {
                        logger.LogError(Resource.Log_TrendErrorWritingSample, error.ErrorDescription);
                        logger.LogTrace(Resource.Log_WriteBulkTrendSamplesOut);
                        return false;
                    }

                    if (!Historian.SendValues(histSamples, out error))
                    {
                        logger.LogError(Resource.Log_TrendErrorWritingBuffer, error.ErrorDescription);
                        logger.LogTrace(Resource.Log_WriteBulkTrendSamplesOut);
                        return false;
                    }

                    // If the retry still fails the method stops; samples sent in earlier batches
                    // stay written even though false is returned.
                    if (!histSamples.Add(dvh, out error))
                    {
                        logger.LogError(Resource.Log_TrendErrorBufferOverflow, error.ErrorDescription);
                        logger.LogTrace(Resource.Log_WriteBulkTrendSamplesOut);
                        return false;
                    }
                    // Counts the sample that went in on the retry, so sampleCount equals the
                    // samples accepted into the list.
                    sampleCount = sampleCount + 1;
                }
                else
                {
                    sampleCount = sampleCount + 1;
                }
            }

            // Sends what the list holds after the loop. A failure here returns false, although
            // earlier sends may already have reached the historian.
            if (!Historian.SendValues(histSamples, out error))
            {
                logger.LogError(Resource.Log_TrendErrorFlushingBuffer, error.ErrorDescription);
                logger.LogTrace(Resource.Log_WriteBulkTrendSamplesOut);
                return false;
            }
            logger.LogTrace(Resource.Log_TrendSamplesSent, sampleCount);
            logger.LogTrace(Resource.Log_WriteBulkTrendSamplesOutSuccess);
            return true;
        }

        public ulong WriteStreamedSamples(IConnectorTrendTag tag, IEnumerable<TrendSample> samples, out TrendSample lastSample)
        {
            ThrowHelper.ThrowIfArgumentNull(tag, nameof(tag));
            ThrowHelper.ThrowIfArgumentNull(samples, nameof(samples));

            // Samples are sent in timestamp order, so lastSample ends as the newest sample
            // written. It is reset first so that it stays null when nothing is written or the
            // connection is closed.
            var trendSamples = samples
                .Where(v => v != null)
                .OrderBy(s => s.Timestamp)
                .ToArray();
            logger.LogTrace(Resource.Log_WriteStreamedTrendSamplesIn, tag.TargetName, trendSamples.Length);
            lastSample = null;
            if (State != ConnectionState.Open)
            {
                logger.LogTrace(Resource.Log_WriteStreamedTrendSamplesOut);
                return 0;
            }

            // A single value object reused for every sample; only value, time and quality change
            // between calls.
            var histSamples = new HistorianDataValue();
            histSamples.TagKey = tag.TargetKey;
            histSamples.DataValueType = ConvertDataType(tag.DataType);

            ulong processed = 0;
            foreach (var ts in trendSamples)
            {
                histSamples.Value = ts.Value;
                histSamples.StartDateTime = ts.Timestamp.UtcDateTime;
                histSamples.OpcQuality = (uint)ts.Quality;

                HistorianAccessError error;
                // Stops at the first rejected sample. With five samples where the third fails, the
                // method returns 2 and lastSample is the second by timestamp, so the caller can
                // resume after it.
                if (Historian.AddStreamedValue(histSamples, out error))
                {
                    lastSample = ts;
                    processed++;
                }
                else
                {
                    logger.LogError(Resource.Log_FailedToWriteStreamedSample, error.ErrorDescription);
                    return processed;
                }
            }

            logger.LogTrace(Resource.Log_TrendSamplesSent, processed);
            logger.LogTrace(Resource.Log_WriteStreamedTrendSamplesOutSuccess);
            return processed;
        }

        public TagStatus AddOrUpdateTag(ITrendTag tag, bool reconfigure, out uint tagKey)
        {
            ThrowHelper.ThrowIfArgumentNull(tag, nameof(tag));
            logger.LogTrace(Resource.Log_AddOrUpdateTagIn, tag.TargetName);

            // Without reconfigure, a tag that already exists by name is reported valid with its
            // key and left unchanged. A failed lookup falls through to adding the tag.
            if (!reconfigure)
            {
                if (Historian.GetTagInfoByName(tag.TargetName, true, out HistorianTag existingTag, out HistorianAccessError e))
                {
                    tagKey = existingTag.TagKey;
                    logger.LogTrace(Resource.Log_AddOrUpdateTagOutSuccess, TagStatus.ConfiguredAndValid, tagKey);
                    return TagStatus.ConfiguredAndValid;
                }
            }

            // Builds the tag definition from the source tag's name, type, units, range and
            // description; ConvertDataType throws for a type it doesn't map.
            var ht = new ArchestrA.HistorianTag();
            ht.TagName = tag.TargetName;
            ht.TagDataType = ConvertDataType(tag.DataType);
            ht.EngineeringUnit = tag.EngineeringUnits;
            ht.MinEU = tag.EngineeringZeroScale;
            ht.MaxEU = tag.EngineeringFullScale;
            ht.TagDescription = tag.Description;

            HistorianAccessError error;
            // A successful add returns Pending with the key AddTag gave back, and callers then
            // poll GetTagStatus until it reports ConfiguredAndValid. On failure the key is forced
            // to 0.
            if (!Historian.AddTag(ht, out tagKey, out error))
            {
                logger.LogError(Resource.Log_AddOrUpdateTagError, tag.TargetName, error.ErrorDescription);
                tagKey = 0;
                logger.LogTrace(Resource.Log_AddOrUpdateTagOut, TagStatus.ConfigurationError);
                return TagStatus.ConfigurationError;
            }

            logger.LogTrace(Resource.Log_AddOrUpdateTagOut, TagStatus.Pending);
            return TagStatus.Pending;
        }

        public TagStatus GetTagStatus(ITrendTag tag, out uint tagKey)
        {
            ThrowHelper.ThrowIfArgumentNull(tag, nameof(tag));
            logger.LogTrace(Resource.Log_GetTagStatusIn, tag.TargetName);

            var tagStatus = new HistorianTagStatus();
            tagStatus.TagName = tag.TargetName;
            // Status is checked for an error first, then for pending, and only then is the tag
            // looked up to get its key. Every outcome other than ConfiguredAndValid hands back key
            // 0.
            Historian.GetTagStatusByName(ref tagStatus);

            if (tagStatus.ErrorOccurred)
            {
                logger.LogError(Resource.Log_GetTagStatusFailed, tag.TargetName);
                tagKey = 0;
                logger.LogTrace(Resource.Log_GetTagStatusOut, TagStatus.ConfigurationError);
                return TagStatus.ConfigurationError;
            }

            if (tagStatus.Pending)
            {
                tagKey = 0;
                logger.LogTrace(Resource.Log_GetTagStatusOut, TagStatus.Pending);
                return TagStatus.Pending;
            }

            // A tag that is no longer pending but cannot be found by name is reported as a
            // configuration error, with the lookup's error type, code and description logged.
            if (Historian.GetTagInfoByName(tag.TargetName, true, out HistorianTag ht, out HistorianAccessError error))
            {
                logger.LogInfo(Resource.Log_GetTagStatusTagFound, tag.TargetName, ht.TagKey);
                tagKey = ht.TagKey;
                logger.LogTrace(Resource.Log_GetTagStatusOut, TagStatus.ConfiguredAndValid);
                return TagStatus.ConfiguredAndValid;
            }

            logger.LogError(Resource.Log_GetTagStatusError, error.ErrorType, error.ErrorCode, error.ErrorDescription);
            tagKey = 0;
            logger.LogTrace(Resource.Log_GetTagStatusOut, TagStatus.ConfigurationError);
            return TagStatus.ConfigurationError;
        }

        public DateTimeOffset CalculateWindowBlockStartTime(DateTimeOffset time)
        {
            // The time is first moved into the historian's zone, so blocks line up with the
            // historian's clock rather than UTC.
            var timeConverted = TimeZoneInfo.ConvertTime(time, timeZoneInfo);
            // Integer division floors to whole blocks counted from tick zero. With hoursPerBlock 2
            // and a converted time of 13:45, the result is 12:00 the same day; with 24 it is that
            // day's midnight.
            var increments = (timeConverted.Ticks / this.hoursPerBlock) / (TimeSpan.TicksPerHour);
            // The offset is taken at the block start, so the result keeps the offset in force
            // then, daylight saving included.
            var blockStart = new DateTime((increments) * this.hoursPerBlock * (TimeSpan.TicksPerHour));
            return new DateTimeOffset(blockStart, timeZoneInfo.GetUtcOffset(blockStart));
        }

        /// <summary>
        /// Maps each connector data type to the historian type of the same kind. Any other value
        /// throws NotSupportedException, which reaches callers of the write and tag methods.
        /// </summary>
        private static HistorianDataType ConvertDataType(TagDataType dataType)
        {
            switch (dataType)
            {
                case TagDataType.Analog:
                    return HistorianDataType.Analog;
                case TagDataType.Signed16:
                    return HistorianDataType.Signed16;
                case TagDataType.Signed32:
                    return HistorianDataType.Signed32;
                case TagDataType.Float:
                    return HistorianDataType.Float;
                case TagDataType.Double:
                    return HistorianDataType.Double;
                case TagDataType.String:
                    return HistorianDataType.String;
                case TagDataType.WideString:
                    return HistorianDataType.WideString;
                case TagDataType.Boolean:
                    return HistorianDataType.Boolean;
                case TagDataType.Int:
                    return HistorianDataType.Integer;
                case TagDataType.UInt:
                    return HistorianDataType.UnsignedInt;
                default:
                    throw new NotSupportedException(string.Format(
                        CultureInfo.InvariantCulture,
                        "DataType {0} was unexpected",
                        dataType));
            }
        }

        private void ReadHistorianBlockInformation()
        {
            if (Historian.GetSystemTimeZoneInfo(out TimeZoneInfo historianTimeZone, out HistorianAccessError error))
            {
                logger.LogInfo(Resource.Log_HistorianTimeZoneFound, historianTimeZone);
                this.timeZoneInfo = historianTimeZone;
            }
            else
            {
                logger.LogWarning(Resource.Log_TimeZoneNotFoundUsingLocal, error);
                this.timeZoneInfo = TimeZoneInfo.Local;
            }

            var numRecords = 0;
            DataTable dataTable = null;

            // With ExecuteScalar the hours value comes back through numRecords, which
            // SetWriteBlockTimeSpan then clamps. On failure the block length falls back to 24
            // hours.
            if (Historian.ExecuteSqlCommand(SqlGetHoursPerBlock, HistorianSqlExecuteOption.ExecuteScalar, ref numRecords, ref dataTable, out error))
            {
                logger.LogInfo(Resource.Log_BlockSizeFound, numRecords);
                SetWriteBlockTimeSpan(numRecords);
            }
            else
            {
                logger.LogWarning(Resource.Log_BlockSizeNotFoundUsingDay, error);
                SetWriteBlockTimeSpan(24);
            }
        }

        /// <summary>
        /// Clamps the requested hours: below 1 becomes 1, any odd value above 1 becomes 2, an even
        /// value of 24 or more becomes 24, and other even values stay. For example, 6 stays 6, 3
        /// becomes 2, 48 becomes 24 and 0 becomes 1.
        /// </summary>
        private void SetWriteBlockTimeSpan(int hours)
        {
            var hourValue = hours;
            if (hours >= 24)
            {
                hourValue = 24;
            }
            if (hours > 1 && hours % 2 != 0)
            {
                hourValue = 2;
            }
            if (hours < 1)
            {
                hourValue = 1;
            }

            this.hoursPerBlock = hourValue;
            WriteBlockTimeSpan = TimeSpan.FromHours(hourValue);
        }

        private System.Version GetHistorianVersion()
        {
            var historVersion = new Version(0, 0, 0, 0);
            int numRecords = 0;
            DataTable dataTable = null;

            if (Historian.ExecuteSqlCommand(SqlGetHistorianVersion,
                    HistorianSqlExecuteOption.ReadOnly, ref numRecords, ref dataTable, out HistorianAccessError error) && dataTable.Rows.Count > 0)
            {
                var historVersionString = dataTable.Rows[0].Field<string>("Value");

                //Forcing all patterns to be like "99.9999.9999.9999" parsable by the parser
                historVersionString = historVersionString.Replace(",", ".");

                System.Version newVersion;
                if (System.Version.TryParse(historVersionString, out newVersion))
                {
                    historVersion = newVersion;

                }
            }
            return historVersion;
        }
    }
}
