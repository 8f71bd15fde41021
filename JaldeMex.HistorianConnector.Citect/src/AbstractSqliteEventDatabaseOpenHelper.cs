namespace JaldeMex.HistorianConnector.Citect
{
	using System;
	using System.Data;
	using System.Globalization;

	using JaldeMex.HistorianConnector.Citect.Properties;
	
	using ServiceStack.OrmLite;
	
	public abstract class AbstractSqliteEventDatabaseOpenHelper
	{
		private readonly int targetVersion;

		protected AbstractSqliteEventDatabaseOpenHelper(IDbConnection database, int targetVersion)
		{
			ThrowHelper.ThrowIfArgumentNull(database, "database");

			// Zero is reserved for a database with no version, so a target of 0 or less could
			// never be told apart from an unversioned file.
			if (targetVersion <= 0)
			{
				throw new ArgumentOutOfRangeException("targetVersion", Resource.Log_SqliteDatabaseOpenHelper_VersionInvalid);
			}
			
			Database = database;
			this.targetVersion = targetVersion;
		}

		protected IDbConnection Database { get; private set; }

		public void CreateOrMigrateTables()
		{
			// Check the database version. Version 0 means there is no user-defined version information, which implies that the
			// database isn't under version control.
			int databaseVersion = GetVersion();

			if (targetVersion != databaseVersion)
			{
				// Page size and WAL mode are set outside the transaction, since SQLite ignores a
				// page_size change on a populated file and cannot switch journal mode inside a
				// transaction. They run only for an unversioned database.
				if (databaseVersion == 0)
				{
					SetPageSize(4096);
					SetJournalModeWal();
				}
				
				using (IDbTransaction transaction = Database.BeginTransaction())
				{
					try
					{
						if (databaseVersion == 0)
						{
							// If we don't have any user-defined version information, the database is either brand new, or it existed
							// prior to the database being under version control. Run the tasks for table creation.
							OnCreate();
						}
						else
						{
							// There is user-defined version of the database, which means that it is under version control. Check the
							// version number of the database.
							if (databaseVersion > targetVersion)
							{
								OnDowngrade(databaseVersion, targetVersion);
							}
							else if (databaseVersion != targetVersion)
							{
								OnUpgrade(databaseVersion, targetVersion);
							}

							// OnModify runs after every upgrade or downgrade, but not after
							// OnCreate.
							OnModify();
						}

						// Update the version and commit (or rollback).
						SetVersion(targetVersion);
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
				// Runs only when the stored version already equals the target; no transaction is
				// opened here.
				OnCheck();
			}
		}

		/// <summary>
		/// Subclasses can implement this to run their create table commands.
		/// </summary>
		protected virtual void OnCreate()
		{
		}

		/// <summary>
		/// Subclasses can implement this to run any modify alter table commands.
		/// </summary>
		protected virtual void OnModify()
		{
		}

		/// <summary>
		/// Subclasses can implement this to run any operations on the database when it is already set to the desired version.
		/// </summary>
		protected virtual void OnCheck()
		{
		}

		/// <summary>
		/// Subclasses can implement this to run alter table commands when upgrading.
		/// </summary>
		/// <param name="oldVersion">The version of the existing database.</param>
		/// <param name="newVersion">The version of the target database.</param>
		protected virtual void OnUpgrade(int oldVersion, int newVersion)
		{
		}

		/// <summary>
		/// Subclasses can implement this to run alter table commands when downgrading.
		/// </summary>
		/// <param name="oldVersion">The version of the existing database.</param>
		/// <param name="newVersion">The version of the target database.</param>
		protected virtual void OnDowngrade(int oldVersion, int newVersion)
		{
		}

		private static bool IsValidPageSize(int size)
		{
			switch (size)
			{
				case 1024:
				case 2048:
				case 4096:
				case 8192:
					return true;
			}

			return false;
		}
		
		private int GetVersion()
		{
			return Database.Scalar<int>("PRAGMA user_version;");
		}

		private void SetVersion(int version)
		{
			Database.ExecuteSql(string.Format(CultureInfo.InvariantCulture, "PRAGMA user_version = {0}", version));
		}

		private void SetPageSize(int size)
		{
			ThrowHelper.ThrowIfArgumentOutOfRange(!IsValidPageSize(size), "size");

			Database.ExecuteSql(string.Format(CultureInfo.InvariantCulture, "PRAGMA page_size = {0}", size));
		}

		private void SetJournalModeWal()
		{
			Database.ExecuteSql("PRAGMA journal_mode = WAL");
		}
	}
}
