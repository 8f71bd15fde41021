using System;
using System.Data;
using System.Linq;
using JaldeMex.HistorianConnector;
using JaldeMex.HistorianConnector.Citect;
using JaldeMex.Tests.Support;
using Xunit;

namespace JaldeMex.Tests
{
    /// <summary>
    /// The connector's Citect sources and their runtime transfers into the historian stand-in.
    /// </summary>
    public class CitectTransferTests
    {
        private const string Connection = "Data Source=ScadaSrv";

        [Fact]
        public void TrendReaderReadsHistorizedTagsTheirRangesAndSamplesByTime()
        {
            var now = Now();
            using (var data = new CtApiData().Server().Cluster("C1")
                       .Row("Trend", "TAG", "Flow", "CLUSTER", "C1", "COMMENT", "Flow trend", "ENG_UNITS", "m3/h", "ENG_ZERO", "0", "ENG_FULL", "250.5", "HISTORIAN", "1")
                       .Row("Trend", "TAG", "Level", "CLUSTER", "C1", "COMMENT", "Level trend", "ENG_UNITS", "m", "ENG_ZERO", "-1", "ENG_FULL", "10", "HISTORIAN", "0")
                       .Trend("Flow", now.AddHours(-30), "1.5", 0x10, "C1")
                       .Trend("Flow", now.AddHours(-20), "2.5", 0x10, "C1")
                       .Trend("Flow", now.AddHours(-10).AddMilliseconds(250), "3.5", 0x20, "C1"))
            using (var reader = new CitectTrendReader(Connection, "C1", false))
            using (var all = new CitectTrendReader(Connection, string.Empty, true))
            {
                Assert.True(reader.Open());
                Assert.Equal(ConnectionState.Open, reader.State);

                var tag = Assert.Single(reader.ReadTags());
                Assert.Equal(new object[] { "C1", "Flow", "C1.Flow", "C1.Flow", TagDataType.Double, "Flow trend", "m3/h", 0.0, 250.5 },
                    new object[] { tag.Cluster, tag.Tag, tag.SourceName, tag.TargetName, tag.DataType, tag.Description, tag.EngineeringUnits, tag.EngineeringZeroScale, tag.EngineeringFullScale });
                Assert.True(all.Open());
                Assert.Equal(new[] { "C1.Flow", "C1.Level" }, all.ReadTags().Select(t => t.SourceName).OrderBy(n => n).ToArray());

                Assert.Equal(now.AddHours(-10).AddMilliseconds(250), reader.DetermineStartTime(tag));

                var result = reader.ReadData(tag, now.AddHours(-30), now.AddHours(-10));
                Assert.Equal(new[] { now.AddHours(-30), now.AddHours(-20) }, result.Samples.Select(s => s.Timestamp).ToArray());
                Assert.Equal(new[] { 1.5, 2.5 }, result.Samples.Select(s => s.Value).ToArray());
                Assert.Equal(new[] { OpcQuality.Good, OpcQuality.Good }, result.Samples.Select(s => s.Quality).ToArray());
                var last = reader.ReadData(tag, now.AddHours(-15), now).Samples.Single();
                Assert.Equal(new object[] { 3.5, "3.5", OpcQuality.Bad }, new object[] { last.Value, last.StringValue, last.Quality });
            }
        }

        /// <summary>The time now in whole seconds, as the CtApi data file keeps it.</summary>
        private static DateTimeOffset Now()
        {
            return DateTimeOffset.FromUnixTimeSeconds(DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }
    }
}
