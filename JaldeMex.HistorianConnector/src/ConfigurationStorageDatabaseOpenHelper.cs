namespace JaldeMex.HistorianConnector
{
    using System.Data;

    using ServiceStack.OrmLite;

    /// <summary>
    /// Sets up database and migrates it, if needed
    /// </summary>
    internal class ConfigurationStorageDatabaseOpenHelper : AbstractSqliteDatabaseOpenHelper
    {
        /// <summary>
        /// The current version of the database.
        /// </summary>
        private const int CacheVersion = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationStorageDatabaseOpenHelper" /> class.
        /// </summary>
        /// <param name="database">The database to open the connection.</param>
        public ConfigurationStorageDatabaseOpenHelper(IDbConnection database)
            : base(database, CacheVersion)
        {
        }

        /// <summary>
        /// Sets up the structure when the database is created.
        /// </summary>
        protected override void OnCreate()
        {
            // The table is created only on a fresh database; raising CacheVersion would need an
            // OnUpgrade override to change the schema.
            this.Database.CreateTable<BasicConfig>();
        }
    }
}
