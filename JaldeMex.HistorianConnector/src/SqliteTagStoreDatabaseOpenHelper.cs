using System.Data;
using ServiceStack.OrmLite;

namespace JaldeMex.HistorianConnector
{
    /// <summary>
    /// Helps the <see cref="SqliteTagStore" /> create or upgrade the database.
    /// </summary>
    internal class SqliteTagStoreDatabaseOpenHelper : AbstractSqliteDatabaseOpenHelper
    {
        /// <summary>
        /// The cache version of this database.
        /// </summary>
        private const int CacheVersion = 2;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqliteTagStoreDatabaseOpenHelper"/> class.
        /// </summary>
        /// <param name="database">The database connection.</param>
        public SqliteTagStoreDatabaseOpenHelper(IDbConnection database)
            : base(database, CacheVersion)
        {
        }

        /// <summary>
        /// Creates a database with the latest version by creating all tables and any other necessary objects.
        /// </summary>
        protected override void OnCreate()
        {
            // CreateTableIfNotExists lets this run safely even when the table is already there.
            this.Database.CreateTableIfNotExists<PersistedTrendTag>();
        }

        /// <summary>
        /// Upgrades the specified old version to the new version by executing any necessary SQL statements.
        /// </summary>
        /// <param name="oldVersion">The existing database version.</param>
        /// <param name="newVersion">The database version.</param>
        /// <remarks>When called, oldVersion is guaranteed to be less than newVersion.</remarks>
        protected override void OnUpgrade(int oldVersion, int newVersion)
        {
            // The base upgrade runs first, then each version step whose old version lies below it,
            // in ascending order.
            base.OnUpgrade(oldVersion, newVersion);

            // A database at version 1 gains the SampleRetrieved column; databases already at
            // version 2 skip this step.
            if (oldVersion < 2)
            {
                this.UpgradeToVersion2();
            }
        }

        /// <summary>
        /// Checks the database version number against the cached version number and verifies the database has not been tampered with.
        /// </summary>
        protected override void OnCheck()
        {
            // When the table is missing it is recreated at the latest schema, so no upgrade step
            // is needed for it.
            if (!this.TableExists())
            {
                this.OnCreate();
            }
        }

        /// <summary>
        /// This method can be used if the database is tampered with, for whatever reason.
        /// </summary>
        protected override void OnModify()
        {
            if (!this.TableExists())
            {
                this.OnCreate();
            }
        }

        /// <summary>
        /// Upgrades to version 2.
        /// </summary>
        private void UpgradeToVersion2()
        {
            // The column is nullable, so rows that already exist keep NULL until they are next
            // written.
            this.Database.ExecuteNonQuery("ALTER TABLE 'TrendTag' ADD COLUMN SampleRetrieved INT NULL;");
        }

        /// <summary>
        /// Determines whether the table exists.
        /// </summary>
        /// <returns><see langword="true" /> if the table exists, <see langword="false" /> otherwise.</returns>
        private bool TableExists()
        {
            return this.Database.TableExists<PersistedTrendTag>();
        }
    }
}
