// Small replacement for the ServiceStack OrmLite/DataAnnotations members this project calls, over
// Mono.Data.Sqlite; written from the callers (JaldeMex.HistorianConnector and its Citect part). Not the real ServiceStack.
namespace ServiceStack.OrmLite
{
    using System.Data;
    using System.Data.Common;
    using System.IO;

    using Mono.Data.Sqlite;

    /// <summary>
    /// The SQLite dialect, the only one there is here.
    /// </summary>
    public static class SqliteDialect
    {
        public static readonly SqliteDialectProvider Provider = new SqliteDialectProvider();
    }

    /// <summary>
    /// Marks the SQLite dialect; it carries no settings.
    /// </summary>
    public sealed class SqliteDialectProvider
    {
        internal SqliteDialectProvider()
        {
        }
    }

    /// <summary>
    /// Opens SQLite connections to one database.
    /// </summary>
    public class OrmLiteConnectionFactory
    {
        private readonly string connectionString;

        /// <summary>
        /// The database file.
        /// </summary>
        private readonly string filePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="OrmLiteConnectionFactory" /> class.
        /// </summary>
        /// <param name="connectionString">The database file path.</param>
        /// <param name="dialectProvider">Must be <see cref="SqliteDialect.Provider" />.</param>
        public OrmLiteConnectionFactory(string connectionString, SqliteDialectProvider dialectProvider)
        {
            // The code writes Windows paths; native SQLite does not see MONO_IOMAP, so the
            // separators are turned here.
            this.filePath = Path.DirectorySeparatorChar == '/' ? connectionString.Replace('\\', '/') : connectionString;
            // Mono.Data.Sqlite sets journal_mode=DELETE on every Open unless told "Default";
            // "Default" keeps the mode the callers set (WAL), which SQLite stores in the file.
            // The callers begin their own transactions, so a connection never enlists in an
            // ambient one (Mono's WCF leaves one on the thread that opens a service host).
            var builder = new DbConnectionStringBuilder { { "Data Source", this.filePath }, { "Journal Mode", "Default" }, { "Enlist", "N" } };
            this.connectionString = builder.ConnectionString;
        }

        /// <summary>
        /// Opens a new connection; the caller disposes it. The folder of the file is created when
        /// missing.
        /// </summary>
        /// <returns>An open connection.</returns>
        public IDbConnection OpenDbConnection()
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(this.filePath));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var connection = new SqliteConnection(this.connectionString);
            try
            {
                connection.Open();
            }
            catch
            {
                connection.Dispose();
                throw;
            }

            return connection;
        }
    }
}
