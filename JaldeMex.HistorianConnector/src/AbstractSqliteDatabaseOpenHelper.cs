namespace JaldeMex.HistorianConnector
{
    using System;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    using ServiceStack.OrmLite;

    using Properties;

    /// <summary>
    /// A helper for <see cref="SQLiteConnections" /> to help with creation and migration.
    /// </summary>
    public abstract class AbstractSqliteDatabaseOpenHelper
    {
        /// <summary>
        /// The target version of the database
        /// </summary>
        private readonly int targetVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractSqliteDatabaseOpenHelper" /> class.
        /// </summary>
        /// <param name="database">The database connection.</param>
        /// <param name="targetVersion">The target version.</param>
        protected AbstractSqliteDatabaseOpenHelper(IDbConnection database, int targetVersion)
        {
            ThrowHelper.ThrowIfArgumentNull(database, "database");

            // Zero is reserved for a freshly created database, so the target version must be at
            // least 1.
            if (targetVersion <= 0)
            {
                throw new ArgumentOutOfRangeException("targetVersion", Resource.Log_SqliteDatabaseOpenHelper_VersionInvalid);
            }

            this.Database = database;
            this.targetVersion = targetVersion;
        }

        /// <summary>
        /// Gets the database connection.
        /// </summary>
        protected IDbConnection Database { get; private set; }

        /// <summary>
        /// Creates or migrates tables based on the current database version and target version.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Rolling back for any change")]
        public void CreateOrMigrateTables()
        {
            // SQLite reports a user_version of 0 for a new database file.
            var currentVersion = this.GetVersion();

            if (this.targetVersion != currentVersion)
            {
                // check if we just created this database and need to set up defaults
                if (currentVersion == 0)
                {
                    // SQLite only applies page_size before the database has content, so it is set
                    // before any table is created.
                    this.SetPageSize(4096);

                    // Setting the journal mode is per-connection information and not saved to the database itself. Therefore any time the database is being initialized we should set to WAL.
                    this.SetJournalModeWal();
                }

                // do stuff in a transaction
                using (var transaction = this.Database.BeginTransaction())
                {
                    try
                    {
                        // A new database gets OnCreate only; OnModify runs only for an existing
                        // database whose version changed.
                        if (currentVersion == 0)
                        {
                            this.OnCreate();
                        }
                        else
                        {
                            if (currentVersion > this.targetVersion)
                            {
                                this.OnDowngrade(currentVersion, this.targetVersion);
                            }
                            else if (currentVersion != this.targetVersion)
                            {
                                this.OnUpgrade(currentVersion, this.targetVersion);
                            }

                            this.OnModify();
                        }

                        // The version is written inside the same transaction, so a failed
                        // migration rolls back and leaves the old version to be retried.
                        this.SetVersion(this.targetVersion);
                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
            else
            {
                // When the versions match, no transaction is opened and only the check hook runs.
                this.OnCheck();
            }
        }

        /// <summary>
        /// To be called when the database has been initialized to perform any additional database setup beyond table creation.
        /// </summary>
        protected virtual void OnCreate()
        {
        }

        /// <summary>
        /// The database has been initialized. This method can modify the database contents. It is run in a transaction.
        /// </summary>
        protected virtual void OnModify()
        {
        }

        /// <summary>
        /// To be called when the database is currently the target version. Can be used for index defragmentation or other extremely infrequent decisions.
        /// </summary>
        protected virtual void OnCheck()
        {
        }

        /// <summary>
        /// Updates the database from its current version to the target version. It is run in a transaction.
        /// </summary>
        /// <param name="oldVersion">The old version.</param>
        /// <param name="newVersion">The new version.</param>
        protected virtual void OnUpgrade(int oldVersion, int newVersion)
        {
        }

        /// <summary>
        /// To be called when the database is currently newer than the target version. Can be used to rollback to some older or different schema. It is run in a transaction.
        /// </summary>
        /// <param name="oldVersion">The old version.</param>
        /// <param name="newVersion">The new version.</param>
        protected virtual void OnDowngrade(int oldVersion, int newVersion)
        {
        }

        /// <summary>
        /// Determines if the requested page size is valid for the SQLite engine.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns><c>true</c> if the size is a valid SQLite page size, otherwise <c>false</c>.</returns>
        private static bool IsValidPageSize(int size)
        {
            return
               size == 1024 ||
               size == 2048 ||
               size == 4096 ||
               size == 8096;
        }

        /// <summary>
        /// Gets the current version of the database.
        /// </summary>
        /// <returns>Returns the current version.</returns>
        private int GetVersion()
        {
            return this.Database.Scalar<int>("PRAGMA user_version;");
        }

        /// <summary>
        /// Sets the version of the database.
        /// </summary>
        /// <param name="version">The version to set to.</param>
        private void SetVersion(int version)
        {
            this.Database.ExecuteSql(string.Format(CultureInfo.InvariantCulture, "PRAGMA user_version = {0}", version));
        }

        /// <summary>
        /// Sets the page size of the database.
        /// </summary>
        /// <param name="size">The size of the bytes for a page.</param>
        private void SetPageSize(int size)
        {
            ThrowHelper.ThrowIfArgumentOutOfRange(!IsValidPageSize(size), "size");
            this.Database.ExecuteSql(string.Format(CultureInfo.InvariantCulture, "PRAGMA page_size = {0}", size));
        }

        /// <summary>
        /// Sets Write-Ahead Logging.
        /// </summary>
        private void SetJournalModeWal()
        {
            this.Database.ExecuteSql("PRAGMA journal_mode = WAL");
        }
    }
}
