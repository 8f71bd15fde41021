using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using JaldeMex.Diagnostics;
using JaldeMex.HistorianConnector.Properties;
using ServiceStack.OrmLite;

namespace JaldeMex.HistorianConnector
{
    /// <summary>
    /// A <see cref="ITagStore"/> that stores trend tags in a SQLite database.
    /// </summary>
    public class SqliteTagStore : ITagStore
    {
        /// <summary>
        /// One logger is shared by every store instance.
        /// </summary>
        private static readonly ILogger logger = LogManager.GetLogger("vjcHist.TagStore");

        private readonly OrmLiteConnectionFactory factory;
        private bool databaseInitialized;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqliteTagStore"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string to open the SQLite database.</param>
        public SqliteTagStore(string connectionString)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(connectionString, "connectionString");
            logger.LogInfo(Resource.Log_SqliteStore_Constructor, connectionString);
            this.factory = new OrmLiteConnectionFactory(connectionString, SqliteDialect.Provider);
        }

        /// <summary>
        /// Finds an existing <see cref="IPersistedTrendTag"/> or creates a new one if it does not already exist.
        /// </summary>
        /// <param name="sourceName">Name of the source.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="cluster">The cluster.</param>
        /// <param name="oldestSampleTime">The oldest sample time.</param>
        /// <param name="lastSampleTime">The last sample time.</param>
        /// <returns>
        /// A <see cref="IPersistedTrendTag"/> with the specified details.
        /// </returns>
        public IPersistedTrendTag FindOrCreateTrendTag(string sourceName, string tag, string cluster, DateTimeOffset oldestSampleTime, DateTimeOffset lastSampleTime)
        {
            ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(sourceName, "sourceName");
            logger.LogTrace(Resource.Log_SqliteStore_FindOrAddTrendTagIn, sourceName);
            PersistedTrendTag record;
            // A new connection is opened and disposed on each call, so no connection is held
            // between calls.
            using (IDbConnection conn = this.OpenConnection())
            {
                // Single returns null when no row matches; if several rows share the source name,
                // only one of them comes back.
                record = conn.Single<PersistedTrendTag>(x => x.SourceName == sourceName);
                if (record == null)
                {
                    // The lookup and the insert run without a transaction, so concurrent callers
                    // can both insert the same source name.
                    record = new PersistedTrendTag(sourceName, tag, cluster, oldestSampleTime, lastSampleTime);
                    // Passing true asks OrmLite for the generated row id, which is copied onto the
                    // record.
                    var result = conn.Insert<PersistedTrendTag>(record, true);
                    record.Id = result;
                }
            }

            logger.LogTrace(Resource.Log_SqliteStore_FindOrAddTrendTagOut, sourceName, record.Id);
            return record;
        }

        /// <summary>
        /// Updates the trend tags.
        /// </summary>
        /// <param name="trendTags">The trend tags.</param>
        /// <remarks>This only updates trend tags.  Alarm tags are ignored.</remarks>
        /// <exception cref="ArgumentNullException"><paramref name="trendTags" /> is <see langword="null" />.</exception>
        public void UpdateTrendTags(IEnumerable<IPersistedTrendTag> trendTags)
        {
            ThrowHelper.ThrowIfArgumentNull(trendTags, "trendTags");
            // Only PersistedTrendTag instances are written; any other IPersistedTrendTag is
            // dropped silently.
            var tags = trendTags.OfType<PersistedTrendTag>().ToArray();

            logger.LogTrace(Resource.Log_SqliteStore_UpdateTrendTagsIn, tags.Length);
            using (IDbConnection conn = this.OpenConnection())
            {
                var result = conn.UpdateAll(tags);
                // A count below the input size means some ids had no matching row; this is logged,
                // not thrown.
                if (result != tags.Length)
                {
                    logger.LogError(Resource.Log_SqliteStore_UpdateTrendTagsFailed);
                }
            }

            logger.LogTrace(Resource.Log_SqliteStore_UpdateTrendTagsOut);
        }

        /// <summary>
        /// Removes a trend tag by id.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public void RemoveTrendTag(long id)
        {
            logger.LogTrace(Resource.Log_SqliteStore_RemoveTrendTagIn, id);
            using (IDbConnection conn = this.OpenConnection())
            {
                // Deleting an id that does not exist removes nothing and is logged as an error,
                // not thrown.
                var result = conn.Delete<PersistedTrendTag>(t => t.Id == id);
                if (result < 1)
                {
                    logger.LogError(Resource.Log_SqliteStore_RemoveTrendTagFailed, id);
                }
            }

            logger.LogTrace(Resource.Log_SqliteStore_RemoveTrendTagOut);
        }

        /// <summary>
        /// Opens a SQLite database connection to the configured database.
        /// </summary>
        /// <returns>An <see cref="IDbConnection" />.</returns>
        private IDbConnection OpenConnection()
        {
            // OrmLite caches a SQLiteConnection.  System.Data.SQLite doesn't like multi-threaded access of this cached connection.
            IDbConnection connection;
            // The factory is locked so that connections are opened, and the schema initialised,
            // one caller at a time.
            lock (this.factory)
            {
                connection = this.factory.OpenDbConnection();

                // Schema creation or migration runs only once per store instance, on the first
                // connection it opens.
                if (!this.databaseInitialized)
                {
                    logger.LogTrace(Resource.Log_SqliteStore_DatabaseInitializeStart);
                    var helper = new SqliteTagStoreDatabaseOpenHelper(connection);
                    // If setup throws, its connection is closed before the error goes on.
                    try
                    {
                        helper.CreateOrMigrateTables();
                    }
                    catch
                    {
                        connection.Dispose();
                        throw;
                    }
                    logger.LogTrace(Resource.Log_SqliteStore_DatabaseInitializeEnd);
                    // The connection used for migration is closed and a fresh one opened, so
                    // callers always receive a new connection.
                    connection.Close();
                    connection = this.factory.OpenDbConnection();
                    this.databaseInitialized = true;
                }
            }

            return connection;
        }
    }
}
