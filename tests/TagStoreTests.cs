/*
 * Checks that TrendTagManager keeps trend tags, their sample times and target status right over
 * SqliteTagStore, over InMemoryTagStore and with no store. Each run adds tags with
 * AddOrUpdateTrendTags and brackets sample-time changes between StartOfPotentialTrendUpdates and
 * ProcessTrendUpdates. A new manager over the same store then shows what was kept. One test builds
 * a version-1 SQLite schema by hand and checks its upgrade.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using JaldeMex.HistorianConnector;
using JaldeMex.HistorianConnector.Citect;
using ServiceStack.OrmLite;
using Xunit;

namespace JaldeMex.Tests
{
    /// <summary>
    /// Trend tag tracking: TrendTagManager over SqliteTagStore and InMemoryTagStore.
    /// </summary>
    public class TagStoreTests : IDisposable
    {
        /// <summary>
        /// The +2 h offset and the 0.1234567 s tail make a store that drops the offset or rounds to
        /// milliseconds fail the reopen asserts.
        /// </summary>
        private static readonly DateTimeOffset Last = new DateTimeOffset(2024, 3, 4, 5, 6, 7, TimeSpan.FromHours(2)).AddTicks(1234567);

        /// <summary>
        /// A negative offset and one extra tick, the smallest step a DateTimeOffset holds, for the
        /// same round-trip check.
        /// </summary>
        private static readonly DateTimeOffset Oldest = new DateTimeOffset(2023, 1, 2, 3, 4, 5, TimeSpan.FromHours(-5)).AddTicks(1);

        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public void Dispose()
        {
            // Tests without a SQLite file never create the folder, and Directory.Delete throws on
            // a missing one.
            if (Directory.Exists(this.folder))
            {
                Directory.Delete(this.folder, true);
            }
        }

        /// <summary>
        /// With sqlite true each manager opens the same file anew; with false all three share one
        /// InMemoryTagStore instance, so both cases play a restart.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ManagerKeepsAddedUpdatedAndRemovedTagsAcrossReopen(bool sqlite)
        {
            var file = Path.Combine(this.folder, "TrendTags.sqlite");
            var memory = new InMemoryTagStore();
            Func<ITagStore> open = () => sqlite ? new SqliteTagStore(file) : (ITagStore)memory;

            // First run: two tags arrive, one gets its sample times.
            var manager = new TrendTagManager(open());
            manager.AddOrUpdateTrendTags(new[] { Tag("A"), Tag("B") });
            manager.StartOfPotentialTrendUpdates();
            // These calls give A its oldest and its last sample time; the second run's asserts
            // show both were stored.
            manager.UpdateTrendTagStartTime(Find(manager, "A"), Oldest, false, true);
            manager.UpdateTrendTagStartTime(Find(manager, "A"), Last, true, false);
            manager.ProcessTrendUpdates();
            // Kept to show that B is matched to its stored record in the second run and replaced
            // by a new one in the third.
            var idB = Find(manager, "B").Id;

            // Second run: both tags are found again with what was stored; then B leaves the source.
            manager = new TrendTagManager(open());
            manager.AddOrUpdateTrendTags(new[] { Tag("A"), Tag("B") });
            var a = Find(manager, "A");
            Assert.Equal(Oldest, a.OldestSampleTime);
            // DateTimeOffset equality compares instants only, so the offset is checked on its own.
            Assert.Equal(Oldest.Offset, a.OldestSampleTime.Offset);
            Assert.Equal(Last, a.LastSampleTime);
            Assert.Equal(Last.Offset, a.LastSampleTime.Offset);
            Assert.True(a.SampleRetrieved);
            Assert.Equal(DateTimeOffset.MinValue, Find(manager, "B").LastSampleTime);
            Assert.Equal(idB, Find(manager, "B").Id);
            // Leaving B out marks it for deletion; it leaves TrendTags only at the next
            // ProcessTrendUpdates.
            manager.AddOrUpdateTrendTags(new[] { Tag("A") });
            Assert.Equal(TagStatus.MarkedForDeletion, Find(manager, "B").TargetStatus);
            manager.StartOfPotentialTrendUpdates();
            manager.ProcessTrendUpdates();
            Assert.Equal(new[] { "C1.A" }, manager.TrendTags.Select(t => t.SourceName));

            // Third run: B is gone from the store, so it comes back as a new record.
            manager = new TrendTagManager(open());
            manager.AddOrUpdateTrendTags(new[] { Tag("A"), Tag("B") });
            Assert.Equal(Last, Find(manager, "A").LastSampleTime);
            // A different Id shows the removal deleted B's row rather than hiding it.
            Assert.NotEqual(idB, Find(manager, "B").Id);
        }

        /// <summary>
        /// Builds a TrendTag table without a SampleRetrieved column, holding one row, at
        /// user_version 1; SqliteTagStore must upgrade it and keep the row.
        /// </summary>
        [Fact]
        public void VersionOneDatabaseGainsSampleRetrievedAndKeepsItsTags()
        {
            var file = Path.Combine(this.folder, "TrendTagsV1.sqlite");
            // The test writes the database itself before any store opens it, so the folder must
            // exist first.
            Directory.CreateDirectory(this.folder);
            using (var db = new OrmLiteConnectionFactory(file, SqliteDialect.Provider).OpenDbConnection())
            {
                db.ExecuteSql("CREATE TABLE \"TrendTag\" (\"Id\" INTEGER PRIMARY KEY AUTOINCREMENT, \"SourceName\" VARCHAR(1024) NULL, " +
                    "\"Tag\" TEXT NULL, \"Cluster\" TEXT NULL, \"OldestSampleTime\" TEXT NULL, \"LastSampleTime\" TEXT NULL);");
                using (var command = db.CreateCommand())
                {
                    command.CommandText = "INSERT INTO \"TrendTag\" (\"SourceName\", \"Tag\", \"Cluster\") VALUES (@s, @t, @c);";
                    AddParameter(command, "@s", "C1.Old");
                    AddParameter(command, "@t", "Old");
                    AddParameter(command, "@c", "C1");
                    command.ExecuteNonQuery();
                }

                db.ExecuteSql("PRAGMA user_version = 1");
            }

            var manager = new TrendTagManager(new SqliteTagStore(file));
            manager.AddOrUpdateTrendTags(new[] { Tag("Old") });
            var old = Find(manager, "Old");
            // AUTOINCREMENT gave the hand-inserted row Id 1, so finding Id 1 shows the row was
            // kept, not recreated.
            Assert.Equal(1, old.Id);
            Assert.False(old.SampleRetrieved);
            manager.StartOfPotentialTrendUpdates();
            manager.UpdateTrendTagStartTime(old, Last, true, false);
            manager.ProcessTrendUpdates();

            manager = new TrendTagManager(new SqliteTagStore(file));
            manager.AddOrUpdateTrendTags(new[] { Tag("Old") });
            Assert.True(Find(manager, "Old").SampleRetrieved);
            Assert.Equal(Last, Find(manager, "Old").LastSampleTime);
            using (var db = new OrmLiteConnectionFactory(file, SqliteDialect.Provider).OpenDbConnection())
            {
                // user_version 2 shows the store recorded the upgrade in the schema version.
                Assert.Equal(2, db.Scalar<int>("PRAGMA user_version;"));
            }
        }

        /// <summary>
        /// With no store, A is set configured with key 7 and B pending with key 8, then both arrive
        /// again with one changed field each.
        /// </summary>
        [Fact]
        public void ChangedTagWithKeyGoesBackForUpdateAndClearedKeysWaitForCreation()
        {
            var manager = new TrendTagManager();
            manager.AddOrUpdateTrendTags(new[] { Tag("A"), Tag("B") });
            Assert.All(manager.TrendTags, t => Assert.Equal(TagStatus.WaitingToBeCreated, t.TargetStatus));
            manager.UpdateTrendTagStatus(Find(manager, "A"), TagStatus.ConfiguredAndValid, 7u);
            manager.UpdateTrendTagStatus(Find(manager, "B"), TagStatus.Pending, 8u);

            var changedA = Tag("A");
            changedA.EngineeringUnits = "bar";
            var changedB = Tag("B");
            changedB.Description = "new";
            manager.AddOrUpdateTrendTags(new[] { changedA, changedB });
            // The changed configured tag goes back to PendingUpdate with its key cleared to 0,
            // while B, still Pending, keeps status and key 8.
            Assert.Equal(TagStatus.PendingUpdate, Find(manager, "A").TargetStatus);
            Assert.Equal(0u, Find(manager, "A").TargetKey);
            Assert.Equal("bar", Find(manager, "A").EngineeringUnits);
            Assert.Equal(TagStatus.Pending, Find(manager, "B").TargetStatus);
            Assert.Equal(8u, Find(manager, "B").TargetKey);
            Assert.Equal("new", Find(manager, "B").Description);

            manager.ClearTrendTagTargetKeys();
            Assert.All(manager.TrendTags, t => Assert.Equal(TagStatus.WaitingToBeCreated, t.TargetStatus));
            Assert.All(manager.TrendTags, t => Assert.Equal(0u, t.TargetKey));
        }

        /// <summary>
        /// Every tag is in cluster C1 with the same fields apart from its name, so only fields a
        /// test edits count as changes.
        /// </summary>
        private static TrendFileTag Tag(string name)
        {
            return new TrendFileTag
            {
                Tag = name,
                Cluster = "C1",
                SourceName = "C1." + name,
                TargetName = "C1." + name,
                DataType = TagDataType.Float,
                Description = "Level " + name,
                EngineeringUnits = "m",
                EngineeringZeroScale = 0,
                EngineeringFullScale = 100
            };
        }

        /// <summary>
        /// Single throws when no tag or more than one has the name.
        /// </summary>
        private static CollectorTrendTag Find(TrendTagManager manager, string name)
        {
            return (CollectorTrendTag)manager.TrendTags.Single(t => t.Tag == name);
        }

        private static void AddParameter(IDbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }
}
