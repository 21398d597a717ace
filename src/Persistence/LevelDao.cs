using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.Core.Serialization;
using Assets.Scripts.Core.Validate;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;

namespace Assets.Scripts.Persistence
{
	public sealed class LevelDao : AbstractDao
	{
		/// <summary>
		/// Each use rereads all levels, through the cache when it is on. Levels without an id are
		/// left out.
		/// </summary>
		public List<int> OrderedLevels => GetAll().Select(level => level.Id).Where(id => id.HasValue).Select(id => id.Value).OrderBy(a => a).ToList();

		/// <summary>
		/// When true, this class will request an save and load from an in-memory cache when available.
		/// </summary>
		public bool Cache = true;

		/// <summary>
		/// Initializes this class for operation.
		/// </summary>
		public LevelDao(Func<IDbConnection> connectionProducer) : base(connectionProducer) { }

		/// <summary>
		/// Launches the table construction if it does not exist.
		/// </summary>
		protected override void InternalCreateTable() => InTransaction(CreateTable, true);

		/// <summary>
		/// Overrides base testing on each API call to just the DbCache.
		/// </summary>
		protected override List<string> CacheKeys => InternalCacheKeys;

		/// <summary>
		/// Attempts to get a level by the given level id.
		/// </summary>
		public bool TryGetLevel(int? id, out Level level)
		{
			// A null id never reaches the database and reports not found.
			if (!id.HasValue)
			{
				level = null;
				return false;
			}

			level = Get(id.Value);
			return level != null;
		}

		/// <summary>
		/// Gets a level by the given unique id. If all is well, no result is guaranteed.
		/// </summary>
		public Level Get(int id) => GetAll(level => level.Id.HasValue && (level.Id.Value == id)).FirstOrDefault();

		/// <summary>
		/// Gets a level by the given unique name. If all is well, no result is guaranteed.
		/// </summary>
		public Level Get(string name) => GetAll(level => string.Equals(level.Name, name)).FirstOrDefault();

		/// <summary>
		/// Gets all Levels stored.
		/// </summary>
		public List<Level> GetAll(Func<Level, bool> filter = null)
		{
			if (Cache)
			{
				// The cache holds the unfiltered list under one key, so every filtered lookup
				// shares a single database read. The filter runs on the cached list and a new list
				// is returned, so callers never get the cached list itself.
				var levels = (List<Level>) DbCache.GetOrAdd(CacheKey, _ => InTransaction<List<Level>>(GetAll, false));
				// A null filter means every level is kept.
				return levels.Where(filter ?? (_ => true)).ToList();
			}

			return InTransaction<List<Level>>(GetAll, false);
		}

		/// <summary>
		/// Creates or updates the given Level.
		/// </summary>
		public void CreateOrUpdate(Level level)
		{
			// The cache is cleared after the write, so the next read goes back to the database
			// rather than returning the list from before this change.
			InTransaction(command => CreateOrUpdate(command, level), true);
			InvalidateCache();
		}

		/// <summary>
		/// Removes all Levels.
		/// </summary>
		public bool DeleteAll()
		{
			InvalidateCache();
			return InTransaction<bool>(DeleteAll, true);
		}

		/// <summary>
		/// Deletes the Level stored at the given id, if any, returning true if a Level is deleted.
		/// </summary>
		public bool Delete(int id)
		{
			InvalidateCache();
			return InTransaction(command => Delete(command, id), true);
		}

		/// <summary>
		/// Deletes the Level stored for the given name, if any, returning true if a Level is deleted.
		/// </summary>
		public bool Delete(string name)
		{
			InvalidateCache();
			return InTransaction(command => Delete(command, name), true);
		}

		/// <summary>
		/// Attempts to delete the given Level by id first, then by name.
		/// </summary>
		public bool Delete(Level level)
		{
			// A null level counts as already deleted.
			if (level == null)
				return true;

			// The id takes precedence. The name is only used when there is no id, and an empty
			// name is not used.
			if (level.Id.HasValue)
				return Delete(level.Id.Value);

			if (!string.IsNullOrEmpty(level.Name))
				return Delete(level.Name);

			LoggingExtensions.Log(null, "Unable to delete level {0}, no id or name.", level);
			return false;
		}

		private static void CreateTable(IDbCommand command)
		{
			command.Parameters.Clear();
			command.CommandText =
				"CREATE TABLE IF NOT EXISTS Level (" +
				"Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT," +
				"Name TEXT UNIQUE," +
				"RowCount INTEGER NOT NULL," +
				"ColumnCount INTEGER NOT NULL," +
				"MaxMovesToWin INTEGER NOT NULL," +
				"Board TEXT NOT NULL)";
			// The index is built when it is missing, whatever the create statement reports.
			command.ExecuteNonQuery();
			command.CommandText = "CREATE INDEX IF NOT EXISTS Level_Index ON Level (Name)";
			command.ExecuteNonQuery();
		}

		internal static List<Level> GetAll(IDbCommand command)
		{
			command.Parameters.Clear();
			command.CommandText = "SELECT Id, Name, RowCount, ColumnCount, MaxMovesToWin, Board FROM Level ORDER BY Id ASC";

			var levels = new List<Level>();
			using (var reader = command.ExecuteReader())
			{
				var row = 0;
				try
				{
					while (reader.Read())
					{
						// A record that fails to read or deserialize is logged by its row position
						// and skipped, so one bad row does not hide the others.
						try
						{
							var id = reader.GetInt32(0);
							// Name may be NULL.
							var name = reader.IsDBNull(1) ? null : reader.GetString(1);
							var rowCount = reader.GetInt32(2);
							var columnCount = reader.GetInt32(3);
							var maxMovesToWin = reader.GetInt32(4);
							// This changes only the returned Level for that one record. The stored
							// row keeps its value until the level is saved again.
							if (id == 91 && maxMovesToWin == 33)
							{
								maxMovesToWin = 34;
							}

							var board = reader.GetString(5).JsonDeserialize<Dictionary<Location, Models.Button>>();
							var level = new Level(id, name, rowCount, columnCount, maxMovesToWin, board);
							levels.Add(level);
						}
						catch (Exception e)
						{
							LoggingExtensions.LogWarn(null, "Caught unexpected exception processing level result for record {0}.", e, row);
						}

						// The row counter counts every record read, including skipped ones, so
						// logged numbers match result positions, not ids.
						row++;
					}
				}
				catch (Exception e)
				{
					LoggingExtensions.LogWarn(null, "Caught unexpected exception processing GetAll for record {0}.", e, row);
				}
			}

			return levels;
		}

		private static void CreateOrUpdate(IDbCommand command, Level level)
		{
			// A level with an id is always treated as an update, even if no row has that id. In
			// that case nothing is written.
			if (level.Id.HasValue)
			{
				Update(command, level);
				return;
			}

			Create(command, level);
		}

		private static void Create(IDbCommand command, Level level)
		{
			command.Parameters.Clear();
			// Create only accepts a level without an id. The id is assigned by the table's
			// autoincrement column and is not written back to the level passed in.
			Validate.Hard.IsFalse(level.Id.HasValue, () => $"Expected Create to be called on in-valid level, but was not: {level}.");
			command.CommandText = "INSERT INTO Level (Name, RowCount, ColumnCount, MaxMovesToWin, Board) VALUES(@name,@rowCount,@columnCount,@maxMovesToWin,@board)";
			InitializeUpdateOrCreateParameters(command, level);
			command.ExecuteNonQuery();
			// This runs on the same command and transaction, after the insert, so the new level
			// row exists when progress records are made. The command's text and parameters are
			// left as that call sets them.
			ProgressionDao.CreateProgressionsForAllLevels(command);
		}

		private static void Update(IDbCommand command, Level level)
		{
			command.Parameters.Clear();
			Validate.Hard.IsTrue(level.Id.HasValue, () => $"Expected Update to be called on valid level, but was not: {level}.");
			command.CommandText =
				"UPDATE Level SET Name=@name,RowCount=@rowCount,ColumnCount=@columnCount,MaxMovesToWin=@maxMovesToWin,Board=@board " +
				"WHERE Id=@id";

			var idParam = command.CreateParameter();
			idParam.ParameterName = "id";
			idParam.Value = level.Id.Value;
			command.Parameters.Add(idParam);

			InitializeUpdateOrCreateParameters(command, level);

			command.ExecuteNonQuery();
		}

		private static void InitializeUpdateOrCreateParameters(IDbCommand command, Level level)
		{
			var nameParam = command.CreateParameter();
			nameParam.ParameterName = "name";
			nameParam.Value = level.Name;
			command.Parameters.Add(nameParam);

			var rowCountParam = command.CreateParameter();
			rowCountParam.ParameterName = "rowCount";
			rowCountParam.Value = level.RowCount;
			command.Parameters.Add(rowCountParam);

			var columnCountParam = command.CreateParameter();
			columnCountParam.ParameterName = "columnCount";
			columnCountParam.Value = level.ColumnCount;
			command.Parameters.Add(columnCountParam);

			var maxMovesToWinParam = command.CreateParameter();
			maxMovesToWinParam.ParameterName = "maxMovesToWin";
			maxMovesToWinParam.Value = level.MaxMovesToWin;
			command.Parameters.Add(maxMovesToWinParam);

			var board = level.Board.JsonStringify(false);
			var boardParam = command.CreateParameter();
			boardParam.ParameterName = "board";
			boardParam.Value = board;
			command.Parameters.Add(boardParam);
		}

		private static bool DeleteAll(IDbCommand command)
		{
			command.Parameters.Clear();
			command.CommandText = "DELETE FROM Level";
			// Returns true when at least one row was removed, so an empty table gives false.
			return command.ExecuteNonQuery() != 0;
		}

		private static bool Delete(IDbCommand command, int id)
		{
			command.Parameters.Clear();
			command.CommandText = "DELETE FROM Level WHERE Id=@id";

			var idParam = command.CreateParameter();
			idParam.ParameterName = "id";
			idParam.Value = id;
			command.Parameters.Add(idParam);

			return command.ExecuteNonQuery() != 0;
		}

		private static bool Delete(IDbCommand command, string name)
		{
			command.Parameters.Clear();
			command.CommandText = "DELETE FROM Level WHERE Name=@name";

			var nameParam = command.CreateParameter();
			nameParam.ParameterName = "name";
			nameParam.Value = name;
			command.Parameters.Add(nameParam);

			return command.ExecuteNonQuery() != 0;
		}

		/// <summary>
		/// This is the one cache key used by this class, shared by all reads and cleared by every
		/// write.
		/// </summary>
		private const string CacheKey = nameof(LevelDao);

		private static readonly List<string> InternalCacheKeys = new List<string>(1) { CacheKey };
	}
}
