/*
 * Keeps alarm-history state in a SQLite database through OrmLite: clusters, alarm tags, per-tag
 * state transitions and per-tag last records. Every public method gets its own connection from
 * OpenConnection and disposes it before returning. The first successful OpenConnection also builds
 * or migrates the tables, under a lock on the factory and a flag, so callers need no separate
 * setup call. Tags are found by source name, and transitions and last records are tied to the tag
 * id found by that name, so they are not stored until the tag itself is. An update that changes
 * other than one row, or a delete that removes none, is logged as an error rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using JaldeMex.Data.CitectClient;
using JaldeMex.Diagnostics;
using JaldeMex.HistorianConnector.Citect.Properties;
using ServiceStack.OrmLite;

namespace JaldeMex.HistorianConnector.Citect
{
   public class SqliteAlarmStore : IAlarmStore
   {
      #region Fields

      private static readonly ILogger logger = LogManager.GetLogger("obroLio.EventStore");
      /// <summary>
      /// Shared by every call to open connections; OpenConnection also locks on it.
      /// </summary>
      private readonly OrmLiteConnectionFactory factory;
      /// <summary>
      /// Set only once table setup has succeeded, and read and written only inside the lock in
      /// OpenConnection.
      /// </summary>
      private bool databaseInitialized;

      #endregion

      #region Constructors

      /// <summary>
      /// Opens no connection, so an unusable database is only found on the first store call.
      /// </summary>
      public SqliteAlarmStore(string connectionString)
      {
         ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(connectionString, "connectionString");
         logger.LogInfo(Resource.Log_SqliteStore_Constructor, connectionString);

         factory = new OrmLiteConnectionFactory(connectionString, SqliteDialect.Provider);
      }

      #endregion

      #region IAlarmStore Members

      #region 集群

      /// <summary>
      /// The two times are used only when a new row is created; an existing cluster with the same
      /// name is returned unchanged.
      /// </summary>
      public IPersistedCluster FindOrCreateCluster(string cluster, DateTimeOffset lastSequenceTime, DateTimeOffset lastConfigChangeTime)
      {
         ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(cluster, "cluster");
         logger.LogTrace(Resource.Log_SqliteStore_FindOrAddClusterIn, cluster);

         PersistedCluster existingCluster;
         using (IDbConnection database = OpenConnection())
         {
            existingCluster = database.Single<PersistedCluster>(x => x.Cluster == cluster);

            if (existingCluster == null)
            {
               existingCluster = new PersistedCluster(cluster, lastSequenceTime, lastConfigChangeTime);
               // Insert with identity selection returns the generated key, which is copied onto
               // the object so later Update calls can find the row by Id.
               long id = database.Insert(existingCluster, true);
               existingCluster.Id = id;
            }
         }

         logger.LogTrace(Resource.Log_SqliteStore_FindOrAddClusterOut, cluster, existingCluster.Id);
         return existingCluster;
      }

      /// <summary>
      /// Writes the passed object's columns back to the row with its Id, so the object should come
      /// from FindOrCreateCluster or RetrieveClusters.
      /// </summary>
      public void UpdateCluster(IPersistedCluster cluster)
      {
         ThrowHelper.ThrowIfArgumentNull(cluster, "cluster");
         PersistedCluster sqliteRecorder = cluster as PersistedCluster;
         logger.LogTrace(Resource.Log_SqliteStore_UpdateClusterIn);

         using (IDbConnection database = OpenConnection())
         {
            int result = database.Update(sqliteRecorder);
            if (result != 1)
            {
               logger.LogError(Resource.Log_SqliteStore_UpdateClusterFailed);
            }
         }
         logger.LogTrace(Resource.Log_SqliteStore_UpdateClusterOut);
      }

      /// <summary>
      /// Only the cluster row is deleted; no tags, transitions or last records are touched here.
      /// </summary>
      public void RemoveCluster(long id)
      {
         logger.LogTrace(Resource.Log_SqliteStore_RemoveClusterIn, id);
         IDbConnection database = OpenConnection();
         try
         {
            int result = database.Delete<PersistedCluster>(x => x.Id == id);
            if (result < 1)
            {
               logger.LogError(Resource.Log_SqliteStore_RemoveClusterFailed, id);
            }
         }
         finally
         {
            if (database != null)
            {
               database.Dispose();
            }
         }
         logger.LogTrace(Resource.Log_SqliteStore_RemoveClusterOut);
      }

      /// <summary>
      /// Reads the whole table; an empty table gives an empty collection.
      /// </summary>
      public IReadOnlyCollection<PersistedCluster> RetrieveClusters()
      {
         using (IDbConnection database = OpenConnection())
         {
            return database.Select<PersistedCluster>();
         }
      }

      #endregion

      #region 报警标签

      /// <summary>
      /// Matching is by SourceName only, so when a tag already exists its other fields are not
      /// refreshed from alarmTag; UpdateAlarmTag does that.
      /// </summary>
      public IPersistedAlarmTag FindOrCreateAlarmTag(IAlarmTag alarmTag)
      {
         ThrowHelper.ThrowIfArgumentNull(alarmTag, "alarmTag");
         logger.LogTrace(Resource.Log_SqliteStore_FindOrAddAlarmTagIn, alarmTag.SourceName);

         PersistedAlarmTag existingAlarmTag;
         using (IDbConnection database = OpenConnection())
         {
            existingAlarmTag = database.Single<PersistedAlarmTag>(x => x.SourceName == alarmTag.SourceName);

            if (existingAlarmTag == null)
            {
               existingAlarmTag = new PersistedAlarmTag(alarmTag);
               long id = database.Insert(existingAlarmTag, true);
               existingAlarmTag.Id = id;
            }
         }

         logger.LogTrace(Resource.Log_SqliteStore_FindOrAddAlarmTagOut, alarmTag.SourceName, existingAlarmTag.Id);
         return existingAlarmTag;
      }

      public long RetrieveAlarmTagId(string sourceName)
      {
         ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(sourceName, "sourceName");
         // -1 means not found. Callers test for an id above zero, so any id not above zero counts
         // as missing.
         long alarmTagId = -1;
         logger.LogTrace(Resource.Log_SqliteStore_RetrieveAlarmTagIdIn);

         using (IDbConnection database = OpenConnection())
         {
            PersistedAlarmTag alarmTag = database.Single<PersistedAlarmTag>(x => x.SourceName == sourceName);
            if (alarmTag != null)
            {
               alarmTagId = alarmTag.Id;
            }
            else
            {
               logger.LogTrace(Resource.Log_SqliteStore_RetrieveAlarmTagIdNotExist, sourceName);
            }
         }

         logger.LogTrace(Resource.Log_SqliteStore_RetrieveAlarmTagIdOut);
         return alarmTagId;
      }

      /// <summary>
      /// Like UpdateCluster, this relies on the Id set when the tag was found or created.
      /// </summary>
      public void UpdateAlarmTag(IPersistedAlarmTag alarmTag)
      {
         ThrowHelper.ThrowIfArgumentNull(alarmTag, "alarmTag");
         PersistedAlarmTag sqliteRecorder = alarmTag as PersistedAlarmTag;
         logger.LogTrace(Resource.Log_SqliteStore_UpdateAlarmTagIn);

         using (IDbConnection database = OpenConnection())
         {
            int result = database.Update(sqliteRecorder);
            if (result != 1)
            {
               logger.LogError(Resource.Log_SqliteStore_UpdateAlarmTagFailed);
            }
         }
         logger.LogTrace(Resource.Log_SqliteStore_UpdateAlarmTagOut);
      }

      /// <summary>
      /// Transitions and last records that carry this tag id stay in their tables.
      /// </summary>
      public void RemoveAlarmTag(long id)
      {
         logger.LogTrace(Resource.Log_SqliteStore_RemoveAlarmTagIn, id);
         IDbConnection database = OpenConnection();
         try
         {
            int result = database.Delete<PersistedAlarmTag>(x => x.Id == id);
            if (result < 1)
            {
               logger.LogError(Resource.Log_SqliteStore_RemoveAlarmTagFailed, id);
            }
         }
         finally
         {
            if (database != null)
            {
               database.Dispose();
            }
         }
         logger.LogTrace(Resource.Log_SqliteStore_RemoveAlarmTagOut);
      }

      /// <summary>
      /// Unlike RetrieveAlarmTagId, sourceName is not checked here, and null comes back when no tag
      /// has that name.
      /// </summary>
      public PersistedAlarmTag RetrieveAlarmTag(string sourceName)
      {
         PersistedAlarmTag alarmTag;
         IDbConnection database = OpenConnection();
         try
         {
            alarmTag = database.Single<PersistedAlarmTag>(x => x.SourceName == sourceName);
         }
         finally
         {
            if (database != null)
            {
               database.Dispose();
            }
         }
         return alarmTag;
      }

      #endregion

      #region 状态更改记录

      /// <summary>
      /// For example, a sourceName with no stored tag gives -1 from RetrieveAlarmTagId, the test
      /// fails, and the transition is dropped without an error.
      /// </summary>
      public void CreateAlarmTransition(string sourceName, AlarmTransition transition)
      {
         ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(sourceName, "sourceName");
         ThrowHelper.ThrowIfArgumentNull(transition, "transition");
         logger.LogTrace(Resource.Log_SqliteStore_CreateAlarmTransitionIn, sourceName);

         PersistedAlarmTransition alarmTransition;
         IDbConnection database = OpenConnection();
         try
         {
            // RetrieveAlarmTagId opens its own second connection while this one is still open.
            long alarmTagId = RetrieveAlarmTagId(sourceName);
            if (alarmTagId > 0)
            {
               alarmTransition = new PersistedAlarmTransition(sourceName, alarmTagId, transition);
               long id = database.Insert(alarmTransition, true);
               alarmTransition.Id = id;
            }
         }
         finally
         {
            if (database != null)
            {
               database.Dispose();
            }
         }
         logger.LogTrace(Resource.Log_SqliteStore_CreateAlarmTransitionOut, sourceName);
      }

      /// <summary>
      /// Deletes every transition with this name; the row count is ignored, so removing none is not
      /// treated as a failure.
      /// </summary>
      public void RemoveAlarmTransitions(string sourceName)
      {
         logger.LogTrace(Resource.Log_SqliteStore_RemoveAlarmTransitionsIn, sourceName);
         IDbConnection database = OpenConnection();
         try
         {
            database.Delete<PersistedAlarmTransition>(t => t.SourceName == sourceName);
         }
         finally
         {
            if (database != null)
            {
               database.Dispose();
            }
         }
         logger.LogTrace(Resource.Log_SqliteStore_RemoveAlarmTransitionsOut);
      }

      /// <summary>
      /// Filters by SourceName; no matches give an empty collection.
      /// </summary>
      public IReadOnlyCollection<PersistedAlarmTransition> RetrieveAlarmTransitions(string sourceName)
      {
         IReadOnlyCollection<PersistedAlarmTransition> alarmTransitions;
         IDbConnection database = OpenConnection();
         try
         {
            alarmTransitions = database.Select<PersistedAlarmTransition>(x => x.SourceName == sourceName);
         }
         finally
         {
            if (database != null)
            {
               database.Dispose();
            }
         }
         return alarmTransitions;
      }

      #endregion

      #region 最后记录

      /// <summary>
      /// Returns null when there is no last record and no stored tag for sourceName; an existing
      /// record is returned as it is, and lastTagSequenceTime and alarmRecord are then ignored.
      /// </summary>
      public IPersistedAlarmLastRecord FindOrCreateAlarmLastRecord(string sourceName, DateTimeOffset lastTagSequenceTime, IPersistedAlarmRecord alarmRecord)
      {
         ThrowHelper.ThrowIfArgumentNullOrWhiteSpace(sourceName, "sourceName");
         ThrowHelper.ThrowIfArgumentNull(alarmRecord, "alarmRecord");
         logger.LogTrace(Resource.Log_SqliteStore_FindOrCreateAlarmLastRecordIn, sourceName);

         PersistedAlarmLastRecord alarmLastRecord;
         using (IDbConnection database = OpenConnection())
         {
            alarmLastRecord = database.Single<PersistedAlarmLastRecord>(x => x.SourceName == sourceName);

            // The tag id is looked up through a second connection even when a record was already
            // found.
            long alarmTagId = RetrieveAlarmTagId(sourceName);
            if (alarmLastRecord == null && alarmTagId > 0)
            {
               alarmLastRecord = new PersistedAlarmLastRecord(sourceName, alarmTagId, lastTagSequenceTime, alarmRecord);
               long id = database.Insert(alarmLastRecord, true);
               alarmLastRecord.Id = id;
            }
         }

         logger.LogTrace(Resource.Log_SqliteStore_FindOrCreateAlarmLastRecordOut, sourceName);
         return alarmLastRecord;
      }

      /// <summary>
      /// Updates by Id, like UpdateCluster and UpdateAlarmTag.
      /// </summary>
      public void UpdateAlarmLastRecord(IPersistedAlarmLastRecord alarmLastRecord)
      {
         ThrowHelper.ThrowIfArgumentNull(alarmLastRecord, "alarmLastRecord");
         PersistedAlarmLastRecord sqliteRecorder = alarmLastRecord as PersistedAlarmLastRecord;
         logger.LogTrace(Resource.Log_SqliteStore_UpdateAlarmLastRecordIn);

         using (IDbConnection database = OpenConnection())
         {
            int result = database.Update(sqliteRecorder);
            if (result != 1)
            {
               logger.LogError(Resource.Log_SqliteStore_UpdateAlarmLastRecordFailed);
            }
         }
         logger.LogTrace(Resource.Log_SqliteStore_UpdateAlarmLastRecordOut);
      }

      /// <summary>
      /// Null when no last record has this source name.
      /// </summary>
      public PersistedAlarmLastRecord RetrieveAlarmLastRecord(string sourceName)
      {
         IDbConnection database = OpenConnection();
         PersistedAlarmLastRecord alarmLastRecord;
         try
         {
            alarmLastRecord = database.Single<PersistedAlarmLastRecord>(x => x.SourceName == sourceName);
         }
         finally
         {
            if (database != null)
            {
               database.Dispose();
            }
         }

         return alarmLastRecord;
      }

      #endregion

      #endregion

      /// <summary>
      /// Hands each caller a new open connection, which the caller must dispose. On the first call
      /// only, that connection is used to create or migrate the tables and is then replaced with a
      /// fresh one.
      /// </summary>
      private IDbConnection OpenConnection()
      {
         IDbConnection connection;
         // The lock lets only one thread run setup; later calls still take the lock, but only to
         // open a connection.
         lock (factory)
         {
            connection = factory.OpenDbConnection();

            if (!databaseInitialized)
            {
               logger.LogTrace(Resource.Log_SqliteStore_DatabaseInitializeStart);
               SqliteEventStoreDatabaseOpenHelper helper = new SqliteEventStoreDatabaseOpenHelper(connection);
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
               connection.Close();

               // Reopen connection to load new database schema
               connection = factory.OpenDbConnection();
               // Set only after setup succeeds, so if setup throws, the next call tries it again.
               databaseInitialized = true;
            }
         }
         return connection;
      }
   }
}
