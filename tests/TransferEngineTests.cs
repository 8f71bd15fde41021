/*
 * Runs the bulk and runtime trend transfer engines end to end and checks the value lines that land
 * in a per-test historian folder. Bulk tests drive an engine through RunBulk, which calls
 * Initialize, repeats DoWork until a pass in TransferringTrendData writes no line, and then calls
 * OnStop. Sources are trend files written by TrendFileBuilder or SimulationTrendReader. Writers
 * are WonderwareTrendWriter or a subclass whose bulk writes throw. The runtime tests cover the
 * engine on its own thread and how it groups tags into time blocks in BackfillStatus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JaldeMex.Contracts;
using JaldeMex.HistorianConnector;
using JaldeMex.HistorianConnector.Citect;
using JaldeMex.HistorianConnector.Simulation;
using JaldeMex.HistorianConnector.Wonderware;
using JaldeMex.IO.Citect.Trends;
using JaldeMex.Tests.Support;
using Xunit;

namespace JaldeMex.Tests
{
    public sealed class TransferEngineTests : IDisposable
    {
        /// <summary>
        /// Shared by every engine in this class; its spans are all 10 ms or less.
        /// </summary>
        private static readonly ConnectorConfiguration Fast =
            new ConnectorConfiguration(TimeSpan.FromMilliseconds(10), TimeSpan.FromMilliseconds(10), TimeSpan.Zero);

        private readonly HistorianFolder historian = new HistorianFolder();

        public void Dispose()
        {
            historian.Dispose();
        }

        /// <summary>
        /// Level holds ten minute samples from 23:55 with values 0, 10.25 … 92.25. Flow has samples
        /// at 23:55:30, 23:57:15 (gated), 00:00:00.5 and 00:04. Within [23:57, 00:02:30) that
        /// leaves six level and two flow samples, the eight lines asserted.
        /// </summary>
        [Fact]
        public void BulkBackfillFromTrendFilesWritesEverySampleInRangeOnce()
        {
            // Minute samples from 23:55, so the range [23:57, 00:02:30) spans two day blocks.
            var t0 = new DateTimeOffset(2024, 3, 1, 23, 55, 0, TimeSpan.Zero);
            var files = Path.Combine(historian.Folder, "trends");
            Directory.CreateDirectory(files);
            var level = Enumerable.Range(0, 10).Select(i => TrendPoint.Valid(t0.AddMinutes(i), i * 10.25)).ToArray();
            var flow = new[]
            {
                TrendPoint.Valid(t0.AddSeconds(30), 1.5), TrendPoint.GatedAt(t0.AddSeconds(135)),
                TrendPoint.Valid(t0.AddSeconds(300.5), 2.5), TrendPoint.Valid(t0.AddMinutes(9), 3.5),
            };
            // A periodic V600 file and an event V531 file, so both eight-byte layouts are read in
            // one run.
            TrendFileBuilder.WriteTrend(files, "TANK_LEVEL", TrendHistoryType.Periodic, TrendVersion.EightByteV600, level);
            TrendFileBuilder.WriteTrend(files, "PUMP_FLOW", TrendHistoryType.Event, TrendVersion.EightByteV531, flow);
            var start = t0.AddMinutes(2);
            var end = t0.AddMinutes(7.5);
            // The SQLite store keeps each tag's progress, so the second RunBulk with this manager
            // finds nothing left in the range.
            var tagManager = new TrendTagManager(new SqliteTagStore(Path.Combine(historian.Folder, "HistorianConnector.TrendTestApp.sqlite")));

            RunBulk(BackfillEngine(tagManager, files, start, end));

            // Built after the run because Lines looks up the keys the historian stored for the
            // tags.
            var expected = Lines("C1.TANK_LEVEL", level.Where(p => p.Time >= start && p.Time < end))
                .Concat(Lines("C1.PUMP_FLOW", flow.Where(p => p.Time >= start && p.Time < end)));
            Assert.Equal(expected.OrderBy(l => l), historian.ValueLines().OrderBy(l => l));
            Assert.Equal(8, historian.ValueLines().Length);

            // The same range again must leave the count at 8, so no sample is written twice.
            RunBulk(BackfillEngine(tagManager, files, start, end));
            Assert.Equal(8, historian.ValueLines().Length);
        }

        /// <summary>
        /// One simulated tag sampled every 50 ms, run by ThreadedTransferEngine; the handler
        /// records each thread that raises TransferStateChanged.
        /// </summary>
        [Fact]
        public void RuntimeEngineOnItsOwnThreadCreatesTagsAndWritesNewSamplesUntilStopped()
        {
            var interval = TimeSpan.FromMilliseconds(50);
            var reader = new SimulationTrendReader(new TrendSimulationConnectionStringBuilder { TagCount = 1, SampleInterval = interval }.ConnectionString);
            var writer = new WonderwareTrendWriter(historian.ConnectionString());
            var tagManager = new TrendTagManager();
            var engine = new RuntimeTrendTransferEngine(Fast, tagManager, writer, reader);
            var engineThreads = new HashSet<int>();
            engine.TransferStateChanged += (s, e) => { lock (engineThreads) engineThreads.Add(Thread.CurrentThread.ManagedThreadId); };
            var threaded = new ThreadedTransferEngine(engine, "Test.RuntimeTransfer");
            var started = DateTimeOffset.Now;

            Assert.True(threaded.Start());
            // The engine thread may be appending a line while it is read: count whole lines only.
            Assert.True(CitectTransferTests.WaitFor(() => historian.ValueLines().Select(l => l.Split(',')).Where(f => f.Length == 5).Select(f => f[2]).Distinct().Count() >= 5, 40));
            // By now at least five distinct sample times (field 2) are written and the engine
            // still runs.
            Assert.Equal(ActivityState.Running, threaded.ActivityState);
            threaded.Stop();
            var stopped = DateTimeOffset.Now;

            Assert.Equal(ActivityState.Stopped, threaded.ActivityState);
            Assert.Equal(ConnectionState.Closed, writer.State);
            // The test thread never raised a state change, so the engine's work ran on the thread
            // ThreadedTransferEngine started.
            Assert.DoesNotContain(Thread.CurrentThread.ManagedThreadId, engineThreads);
            var tag = tagManager.TrendTags.Single();
            Assert.Equal(TagStatus.Ready, tag.TargetStatus);
            Assert.Equal(historian.StoredTag(tag.TargetName).TagKey, tag.TargetKey);

            var lines = historian.ValueLines();
            var times = lines.Select(l => DateTimeOffset.Parse(l.Split(',')[2])).Distinct().ToArray();
            Assert.All(lines, l => Assert.StartsWith(tag.TargetName + ",", l));
            // Each time lies between one second before the start and the stop, and distinct times
            // are whole multiples of 50 ms apart.
            Assert.All(times, t => Assert.InRange(t, started.AddSeconds(-1), stopped));
            Assert.All(times.Zip(times.Skip(1), (a, b) => b - a), d => Assert.Equal(0, d.Ticks % interval.Ticks));
            // After 200 ms idle the count is unchanged, so nothing was written after Stop
            // returned.
            Thread.Sleep(200);
            Assert.Equal(lines.Length, historian.ValueLines().Length);

            // Started again after its stop, it goes on writing.
            Assert.True(threaded.Start());
            Assert.True(CitectTransferTests.WaitFor(() => historian.ValueLines().Length > lines.Length, 40));
            threaded.Stop();
            Assert.Equal(ActivityState.Stopped, threaded.ActivityState);
        }

        /// <summary>
        /// Five Ready tags T0 to T4 each get a last sample time from times, picked by the digit in
        /// the tag name. One DoWork groups them by block start: two on day, two on day + 2 and one
        /// on day + 3. The expected times show day-long blocks, with no entry for the empty day +
        /// 1.
        /// </summary>
        [Fact]
        public void RuntimeEngineCountsEveryArchiveTagInTheBlockItFallsIn()
        {
            // Opened first, so the engine keeps the tags' keys and status.
            var writer = new WonderwareTrendWriter(historian.ConnectionString());
            Assert.True(writer.Open());
            var day = writer.CalculateWindowBlockStartTime(new DateTimeOffset(2024, 6, 10, 12, 0, 0, TimeSpan.Zero));
            var times = new[] { day.AddHours(10), day.AddHours(11), day.AddDays(2).AddHours(5), day.AddDays(2).AddHours(7), day.AddDays(3).AddHours(1) };
            var tagManager = new TrendTagManager();
            tagManager.AddOrUpdateTrendTags(times.Select((t, i) => new TrendFileTag { SourceName = "C1.T" + i, Tag = "T" + i, Cluster = "C1" }).ToArray());
            foreach (var tag in tagManager.TrendTags)
            {
                tagManager.UpdateTrendTagStatus(tag, TagStatus.Ready, 1u);
                tagManager.UpdateTrendTagStartTime(tag, times[int.Parse(tag.Tag.Substring(1))], true, false);
            }

            var engine = new RuntimeTrendTransferEngine(Fast, tagManager, writer, new SimulationTrendReader("Tags=1"));
            engine.DoWork();

            Assert.Equal(new[] { day, day.AddDays(2), day.AddDays(3) }, engine.BackfillStatus.Select(b => b.Time));
            Assert.Equal(new[] { 2, 2, 1 }, engine.BackfillStatus.Select(b => b.TagCount));
        }

        /// <summary>
        /// Every bulk write throws. The run must end without a value line and leave the tag's last
        /// sample time at the range start, so the block waits for the next pass.
        /// </summary>
        [Fact]
        public async Task BulkEngineLeavesABlockWhoseWriteThrowsForTheNextPass()
        {
            var end = DateTimeOffset.Now.AddHours(-1);
            var tagManager = new TrendTagManager();
            var engine = new BulkTrendTransferEngine(Fast, tagManager, new FailingBulkWriter(historian.ConnectionString()),
                new SimulationTrendReader("Tags=1;Sample Interval=00:10:00"), end.AddHours(-1), end);

            // Without a time limit a pass that never returns would stop the whole test run.
            var run = Task.Run(() => RunBulk(engine));
            // Assert.Same passes only if the run finished before the 40 s delay; awaiting it then
            // rethrows anything the run raised.
            Assert.Same(run, await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(40))));
            await run;
            Assert.Empty(historian.ValueLines());
            Assert.Equal(end.AddHours(-1), tagManager.TrendTags.Single().LastSampleTime);
        }

        [Fact]
        public void BulkEngineWaitsForASupportedHistorianThenStepsThroughItsStates()
        {
            // The variable makes the historian report version 10.0.0.0. The asserts below show the
            // engine keeps retrying the connection in OpeningConnections with the writer closed
            // and no state change raised.
            Environment.SetEnvironmentVariable(HistorianFolder.VersionVariable, "10.0.0.0");
            var writer = new WonderwareTrendWriter(historian.ConnectionString());
            var end = DateTimeOffset.Now.AddHours(-1);
            var engine = new BulkTrendTransferEngine(Fast, new TrendTagManager(), writer,
                new SimulationTrendReader("Tags=2;Sample Interval=00:01:00"), end.AddHours(-1), end);
            var states = new List<TransferState>();
            engine.TransferStateChanged += (s, e) => states.Add(e.NewState);

            engine.Initialize();
            for (var i = 0; i < 3; i++)
            {
                engine.DoWork();
            }

            Assert.Equal(TransferState.OpeningConnections, engine.State);
            Assert.Equal(ConnectionState.Closed, engine.WriterState);
            Assert.Empty(states);

            // With the variable cleared the engine connects. Two tags with one-minute samples over
            // the hour give 60 lines each, none duplicated.
            Environment.SetEnvironmentVariable(HistorianFolder.VersionVariable, null);
            RunBulk(engine);

            Assert.Equal(
                new[] { TransferState.ReadingTrendTags, TransferState.AddingOrUpdatingHistorianTags, TransferState.ReadingOldestTagTimes, TransferState.TransferringTrendData },
                states.ToArray());
            // Field 0 of a line is the tag name.
            var perTag = historian.ValueLines().GroupBy(l => l.Split(',')[0]).ToArray();
            Assert.Equal(2, perTag.Length);
            Assert.All(perTag, g => Assert.Equal(60, g.Distinct().Count()));
            Assert.All(perTag, g => Assert.Equal(60, g.Count()));

            // OnStop closed the writer: the next run falls back, reopens, finds its tags again and
            // has nothing left to write.
            states.Clear();
            RunBulk(engine);
            Assert.Equal(
                new[] { TransferState.OpeningConnections, TransferState.ReadingTrendTags, TransferState.AddingOrUpdatingHistorianTags, TransferState.ReadingOldestTagTimes, TransferState.TransferringTrendData },
                states.ToArray());
            Assert.Equal(120, historian.ValueLines().Length);
        }

        /// <summary>
        /// A first run moves two simulated tags into a SQLite store. A second run whose source
        /// yields one tag must drop the other, keep the first Ready and write no new line.
        /// </summary>
        [Fact]
        public void TagGoneFromTheSourceIsTidiedAwayAndTheRestResume()
        {
            var database = Path.Combine(historian.Folder, "tags.sqlite");
            var tagManager = new TrendTagManager(new SqliteTagStore(database));
            var end = DateTimeOffset.Now.AddHours(-1);
            RunBulk(new BulkTrendTransferEngine(Fast, tagManager, new WonderwareTrendWriter(historian.ConnectionString()),
                new SimulationTrendReader("Tags=2;Sample Interval=00:10:00"), end.AddHours(-1), end));
            var written = historian.ValueLines().Length;
            // Sorted so that names[0] is the tag the one-tag source still yields, as the assert on
            // the remaining tag shows.
            var names = tagManager.TrendTags.Select(t => t.SourceName).OrderBy(n => n).ToArray();

            var engine = new BulkTrendTransferEngine(Fast, tagManager, new WonderwareTrendWriter(historian.ConnectionString()),
                new SimulationTrendReader("Tags=1;Sample Interval=00:10:00"), end.AddHours(-1), end);
            RunBulk(engine);

            Assert.Equal(TransferState.TransferringTrendData, engine.State);
            Assert.Equal(new[] { names[0] }, tagManager.TrendTags.Select(t => t.SourceName));
            Assert.Equal(TagStatus.Ready, tagManager.TrendTags.Single().TargetStatus);
            Assert.Equal(written, historian.ValueLines().Length);
            // A fresh store over the same file finds end as the kept tag's last sample time. The
            // dropped tag comes back with the MinValue passed in, so its stored record was
            // deleted.
            var store = new SqliteTagStore(database);
            Assert.Equal(end, store.FindOrCreateTrendTag(names[0], null, null, DateTimeOffset.MinValue, DateTimeOffset.MinValue).LastSampleTime);
            Assert.Equal(DateTimeOffset.MinValue, store.FindOrCreateTrendTag(names[1], null, null, DateTimeOffset.MinValue, DateTimeOffset.MinValue).LastSampleTime);
        }

        /// <summary>
        /// The WPF test app's composition of a back-fill from trend files.
        /// </summary>
        private BulkTrendTransferEngine BackfillEngine(ITagManager tagManager, string folder, DateTimeOffset start, DateTimeOffset end)
        {
            // Points at the historian folder's server with fixed credentials. The reader takes the
            // trend file folder and cluster C1, which gives source names such as C1.TANK_LEVEL.
            var writer = new WonderwareTrendWriter(new HistorianConnectionStringBuilder
            {
                DataSource = historian.ServerName,
                UserId = "user",
                Password = "secret",
            }.ConnectionString);
            var reader = new TrendFilesReader(new TrendFilesConnectionStringBuilder { Folder = folder, Cluster = "C1" }.ConnectionString);
            return new BulkTrendTransferEngine(Fast, tagManager, writer, reader, start, end);
        }

        /// <summary>
        /// Drives the engine as the WPF test app's worker does, until a transfer pass writes nothing.
        /// </summary>
        private void RunBulk(ITransferEngine engine)
        {
            var watch = Stopwatch.StartNew();
            engine.Initialize();
            while (true)
            {
                // Fails the test if no ending pass comes within 30 s.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "The back-fill did not finish.");
                var before = engine.State;
                var written = historian.ValueLines().Length;
                engine.DoWork();
                // Only a pass that starts and ends in TransferringTrendData and adds no line ends
                // the loop. Passes in other states, or that change state, keep it going.
                if (before == TransferState.TransferringTrendData && engine.State == before && historian.ValueLines().Length == written)
                {
                    break;
                }
            }

            engine.OnStop();
        }

        /// <summary>
        /// A historian writer whose bulk writes throw, as when its connection fails for good.
        /// </summary>
        private sealed class FailingBulkWriter : WonderwareTrendWriter, ITrendWriter
        {
            public FailingBulkWriter(string connectionString)
                : base(connectionString)
            {
            }

            /// <summary>
            /// Listing ITrendWriter again on this class re-implements the interface. Engine calls
            /// through ITrendWriter reach this method, while calls typed as WonderwareTrendWriter
            /// still reach the base one.
            /// </summary>
            public new bool WriteBulkSamples(IConnectorTrendTag tag, IEnumerable<HistorianConnector.TrendSample> samples)
            {
                throw new InvalidOperationException("The historian connection failed.");
            }
        }

        /// <summary>
        /// Builds the lines the historian folder should hold for one tag's points, with the key it
        /// stored for that tag. Gated points are expected as value 0 with Bad quality, the rest
        /// with Good.
        /// </summary>
        private IEnumerable<string> Lines(string tagName, IEnumerable<TrendPoint> points)
        {
            var key = historian.StoredTag(tagName).TagKey;
            return points.Select(p => HistorianFolder.Line(tagName, key, new HistorianConnector.TrendSample
            {
                Timestamp = p.Time,
                Value = p.Gated ? 0 : p.Value,
                Quality = p.Gated ? OpcQuality.Bad : OpcQuality.Good,
            }));
        }
    }
}
