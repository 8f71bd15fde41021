/*
 * Tells the base helper that this schema is version 2 and defines its four tables: clusters, alarm
 * tags, transitions and last records. Each of its create, check and modify hooks makes sure all
 * four tables exist.
 */
using System.Data;
using ServiceStack.OrmLite;

namespace JaldeMex.HistorianConnector.Citect
{
   internal class SqliteEventStoreDatabaseOpenHelper : AbstractSqliteEventDatabaseOpenHelper
   {
      private const int CacheVersion = 2;

      public SqliteEventStoreDatabaseOpenHelper(IDbConnection database)
         : base(database, CacheVersion)
      {
      }

      protected override void OnCreate()
      {
         CreateTables();
      }

      /// <summary>
      /// If any one of the four tables is missing, CreateTables runs, and it creates only the
      /// missing ones.
      /// </summary>
      protected override void OnCheck()
      {
         if (!TableExists())
         {
            CreateTables();
         }
      }

      /// <summary>
      /// The same check as OnCheck: existing tables keep their columns, and only missing tables are
      /// added.
      /// </summary>
      protected override void OnModify()
      {
         if (!TableExists())
         {
            CreateTables();
         }
      }

      #region Helpers

      private void CreateTables()
      {
         Database.CreateTableIfNotExists<PersistedCluster>();
         Database.CreateTableIfNotExists<PersistedAlarmTag>();
         Database.CreateTableIfNotExists<PersistedAlarmTransition>();
         Database.CreateTableIfNotExists<PersistedAlarmLastRecord>();
      }

      /// <summary>
      /// True only when all four tables exist.
      /// </summary>
      private bool TableExists()
      {
         return Database.TableExists<PersistedCluster>()
            && Database.TableExists<PersistedAlarmTag>()
            && Database.TableExists<PersistedAlarmTransition>()
            && Database.TableExists<PersistedAlarmLastRecord>();
      }

      #endregion
   }
}
