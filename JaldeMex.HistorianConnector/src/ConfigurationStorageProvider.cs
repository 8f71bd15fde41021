namespace JaldeMex.HistorianConnector
{
    using System;
    using System.Data;
    using System.Linq;

    using Diagnostics;
    using Properties;

    using ServiceStack.OrmLite;

    /// <summary>
    /// Stores historian configurations to persistent storage.
    /// </summary>
    internal class ConfigurationStorageProvider : IConfigurationStorageProvider
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILogger logger = LogManager.GetLogger("vjcHist.ConfigStore");

        /// <summary>
        /// The connection factory.
        /// </summary>
        private readonly OrmLiteConnectionFactory factory;

        /// <summary>
        /// Flag to determine if the database has been initialized.
        /// </summary>
        private bool databaseInitialized;

        /// <summary>
        /// The object used to control multithreaded access.
        /// </summary>
        private readonly object padlock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationStorageProvider" /> class.
        /// </summary>
        /// <param name="storagePath">The storage path for the caching SQLite database.</param>
        internal ConfigurationStorageProvider(string storagePath)
        {
            this.factory = new OrmLiteConnectionFactory(storagePath, SqliteDialect.Provider);
        }

        /// <summary>
        /// Reads a configuration from storage.
        /// </summary>
        /// <param name="key">The key to retrieve.</param>
        /// <returns>The stored configuration value or <c>null</c> if there is no configuration value stored.</returns>
        public string ReadConfig(string key)
        {
            string value = null;

            ThrowHelper.ThrowIfArgumentNull(key, "key");

            // All reads and writes go through one lock, so a write's select-then-insert cannot
            // interleave with another call.
            lock (this.padlock)
            {
                using (var connection = this.OpenConnection())
                {
                    // All rows are loaded and compared in memory with case-sensitive ordinal
                    // equality; if a key appears twice the first row wins.
                    var config = connection.Select<BasicConfig>().FirstOrDefault(c => c.Key.Equals(key));

                    if (config != null)
                    {
                        value = config.Value;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Writes the configuration to storage.
        /// </summary>
        /// <param name="key">The configuration key.</param>
        /// <param name="value">The configuration value.</param>
        /// <returns><c>true</c> if the configuration was written successfully, otherwise <c>false</c>.</returns>
        public bool WriteConfig(string key, string value)
        {
            ThrowHelper.ThrowIfArgumentNull(key, "key");

            lock (this.padlock)
            {
                using (var connection = this.OpenConnection())
                {
                    var config = connection.Select<BasicConfig>().FirstOrDefault(c => c.Key.Equals(key));

                    if (config == null)
                    {
                        // A key not yet present gets a new row; an existing key has its value
                        // updated in place.
                        connection.Insert(new BasicConfig(key, value), false);
                    }
                    else
                    {
                        config.Value = value;
                        connection.Update(config);
                    }
                }
            }

            // This always returns true; any storage failure surfaces as an exception instead.
            return true;
        }

        /// <summary>
        /// Opens a database connection to the SQLite database
        /// </summary>
        /// <returns>
        /// An <see cref="IDbConnection" /> that can be used to perform operations.
        /// </returns>
        private IDbConnection OpenConnection()
        {
            IDbConnection dbConnection;

            // Synchronize the database initialization.
            lock (this.factory)
            {
                // Get a connection from ServiceStack.OrmLite.
                dbConnection = this.factory.OpenDbConnection();

                // Check if the database has been initialized yet.
                if (!this.databaseInitialized)
                {
                    logger.LogTrace(Resource.Log_SqliteStore_DatabaseInitializeStart);

                    // Create the helper and let it take over.
                    var dbOpenHelper = new ConfigurationStorageDatabaseOpenHelper(dbConnection);
                    // If setup throws, its connection is closed and the flag stays false, so the
                    // next connection attempt runs it again.
                    try
                    {
                        dbOpenHelper.CreateOrMigrateTables();
                    }
                    catch
                    {
                        dbConnection.Dispose();
                        throw;
                    }

                    logger.LogTrace(Resource.Log_SqliteStore_DatabaseInitializeEnd);

                    // Close the helper's connection, as it's not guaranteed to flush from memory
                    // Get a new connection from ServiceStack.OrmLite.
                    dbConnection.Close();
                    // The connection handed back to the caller is a fresh one, not the one used
                    // for setup.
                    dbConnection = this.factory.OpenDbConnection();

                    // Mark the database as initialized for future startups.
                    this.databaseInitialized = true;
                }
            }

            return dbConnection;
        }
    }
}
