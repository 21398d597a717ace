using Assets.Scripts.Core.Extension;
using Assets.Scripts.Core.Serialization;
using Assets.Scripts.Extensions;
using Assets.Scripts.Game;
using Assets.Scripts.Models;
using Button = Assets.Scripts.Models.Button;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Persistence
{
    /// <summary>
    /// A DAO for the Level class
    /// </summary>
    public sealed class ProceduralLevelDao : AbstractDao
    {
        /// <summary>
        /// The key in the cache for retrieving all unsolved levels 
        /// </summary>
        private const string AllUnsolvedCacheKey = nameof(ProceduralLevelDao) + "_" + nameof(GetAllUnsolved);

        /// <summary>
        /// The key in the cache for retrieving the count of all solved levels 
        /// </summary>
        private const string AllSolvedCacheKey = nameof(ProceduralLevelDao) + "_" + nameof(GetSolvedCount);

        /// <summary>
        /// The keys to the cached items that would be invalidated if modifications were made to data
        /// </summary>
        private static readonly List<string> InternalCacheKeys = new List<string>(2)
        {
            AllUnsolvedCacheKey,
            AllSolvedCacheKey,
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="ProceduralLevelDao"/> class.
        /// </summary>
        /// <param name="connectionProducer">The function that returns a connection to the database file</param>
        public ProceduralLevelDao(Func<IDbConnection> connectionProducer) : base(connectionProducer)
        {
        }

        /// <summary>
        /// Gets the keys to the cached items that would be invalidated if modifications were made to data
        /// </summary>
        protected override List<string> CacheKeys => InternalCacheKeys;

        /// <summary>
        /// Creates the database tables
        /// </summary>
        protected override void InternalCreateTable()
        {
            InTransaction(CreateTable, true);
        }

        /// <summary>
        /// Gets the total number of unsolved levels
        /// </summary>
        /// <returns>The number of unsolved levels</returns>
        public int GetUnsolvedCount()
        {
            // A missing cached set counts as zero.
            return GetAllUnsolved()?.Count ?? 0;
        }

        /// <summary>
        /// Gets the total number of solved levels
        /// </summary>
        /// <returns>The number of solved levels</returns>
        public int GetSolvedCount()
        {
            // The cache stores plain objects, so the count is cast back; it is computed once and
            // then served from the cache until an invalidation drops it.
            return (int)DbCache.GetOrAdd(AllSolvedCacheKey, _ => InTransaction(GetSolvedCount, false));
        }

        /// <summary>
        /// Create a new instance of the <see cref="Level"/> class in the database
        /// </summary>
        /// <param name="level">The level to be added.</param>
        /// <returns>The level as stored in the database, or null if it could not be stored</returns>
        public Level Create(Level level)
        {
            if (level == null)
            {
                return null;
            }

            // Dropping the cached unsolved set and solved count once the row is inserted makes the
            // next read reload them with the new row.
            var created = InTransaction(
                command =>
                {
                    if (!Create(command, level))
                    {
                        // The insert affected no rows, so there is nothing to read back.
                        return null;
                    }

                    // The row is read back by Name, which the table keeps unique, to return the
                    // level with the Id the database assigned.
                    if (TryGetByName(command, level.Name, out Level levelResult, out _))
                    {
                        return levelResult;
                    }

                    return null;
                },
                true);
            InvalidateCache();
            return created;
        }

        /// <summary>
        /// Update an existing move count in the database
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="moves">The moves.</param>
        /// <param name="solved">A flag indicating whether or not the level was solved.</param>
        public void Update(Level level, List<Move> moves, bool solved)
        {
            // The Id is the key of the unsolved cache, so a level without one is ignored rather
            // than cached or written.
            if (level?.Id == null)
            {
                return;
            }

            // queue up an eventual persisting to the backing store, so that the writing happens later and does not skip the
            // db cache (the database cache clears the data if there are changes expected to be made to the backing store
            // but it hasn't happened yet)
            if (solved)
            {
                // A solved level leaves the unsolved set and raises the solved count, so both
                // cached entries are dropped and the row is written at once rather than queued,
                // after the queued writes of earlier moves, which would otherwise undo it.
                InvalidateCache();
                DrainTaskQueue();
                InTransaction(command => Update(command, level, moves, solved), true);
            }
            else
            {
                SortedDictionary<int, Tuple<Level, List<Move>>> currentUnsolved;
                SortedDictionary<int, Tuple<Level, List<Move>>> updatedUnsolved;
                do
                {
                    currentUnsolved = GetAllUnsolved();
                    // The cached dictionary is never changed in place; a copy is built with this
                    // level's entry added or replaced by Id, so readers holding the old instance
                    // see a consistent snapshot.
                    updatedUnsolved = new SortedDictionary<int, Tuple<Level, List<Move>>>(currentUnsolved)
                    {
                        [level.Id.Value] = Tuple.Create(level, moves)
                    };
                }
                while (!DbCache.TryUpdate(AllUnsolvedCacheKey, updatedUnsolved, currentUnsolved));

                // The database write is queued only after the cache already holds the new moves,
                // so reads in between are served from memory rather than from the stale table row.
                DbTaskQueue.Enqueue(() => InTransaction(command => Update(command, level, moves, false), true));
            }
        }

        /// <summary>
        /// Gets the latest unsolved level
        /// </summary>
        /// <param name="level">The latest unsolved level</param>
        /// <param name="moves">The solution, if it's been found, else null</param>
        /// <returns><see langword="true"/> if an unsolved level was found, else <see langword="false"/></returns>
        public bool TryGetLatestUnsolved(out Level level, out List<Move> moves)
        {
            var unsolvedLevels = GetAllUnsolved();
            // Null and empty sets are both reported as no unsolved level found.
            if (unsolvedLevels == null || unsolvedLevels.Count == 0)
            {
                level = null;
                moves = null;
                return false;
            }

            // Although the query sorts by Id descending, the SortedDictionary keeps keys
            // ascending, so the last key is the highest Id, the most recently created level under
            // AUTOINCREMENT.
            var lastId = unsolvedLevels?.Keys.LastOrDefault();
            if (lastId.HasValue && unsolvedLevels.TryGetValue(lastId.Value, out var last))
            {
                level = last.Item1;
                moves = last.Item2;

                return true;
            }

            level = null;
            moves = null;
            return false;
        }

        /// <summary>
        /// Gets all unsolved levels
        /// </summary>
        /// <returns>The unsolved levels mapped to the moves made so far, sorted by id</returns>
        private SortedDictionary<int, Tuple<Level, List<Move>>> GetAllUnsolved()
        {
            // Loads every unsolved row on the first request and keeps the result cached; later
            // reads do not touch the database until the entry is invalidated.
            return (SortedDictionary<int, Tuple<Level, List<Move>>>)DbCache.GetOrAdd(AllUnsolvedCacheKey, _ => InTransaction(GetAllUnsolved, false));
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="command">The command.</param>
        private static void CreateTable(IDbCommand command)
        {
            // Parameters are cleared first because the same command object is reused across the
            // steps of one transaction.
            command.Parameters.Clear();
            //                                                         0   1     2         3            4              5            6         7      
            command.CommandText = "CREATE TABLE IF NOT EXISTS ProceduralLevel (Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,Name TEXT UNIQUE,RowCount INTEGER NOT NULL,ColumnCount INTEGER NOT NULL,MaxMovesToWin INTEGER NOT NULL,Board TEXT NOT NULL,Solved INTEGER NOT NULL,Moves TEXT)";
            command.ExecuteNonQuery();
            command.CommandText = "CREATE INDEX IF NOT EXISTS ProceduralLevel_Index ON ProceduralLevel (Name)";
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Gets all unsolved procedural levels, sorted by id
        /// </summary>
        /// <param name="command">The command for accessing the db</param>
        /// <returns>The sorted list of levels mapped to moves made so far</returns>
        private static SortedDictionary<int, Tuple<Level, List<Move>>> GetAllUnsolved(IDbCommand command)
        {
            command.Parameters.Clear();
            // Solved != 1 matches every row not marked solved, including newly created rows, which
            // are stored with 0.
            command.CommandText = "SELECT Id, Name, RowCount, ColumnCount, MaxMovesToWin, Board, Moves FROM ProceduralLevel WHERE Solved != 1 ORDER BY Id desc";

            var result = new SortedDictionary<int, Tuple<Level, List<Move>>>();
            using (var reader = command.ExecuteReader())
            {
                var index = 0;
                try
                {
                    while (reader.Read())
                    {
                        try
                        {
                            var id = reader.GetInt32(0);
                            var name = reader.GetString(1);
                            var rowCount = reader.GetInt32(2);
                            var columnCount = reader.GetInt32(3);
                            var maxMovesToWin = reader.GetInt32(4);
                            var workBoardStr = reader.GetString(5);
                            var workBoard = Serializer.JsonDeserialize<Dictionary<Location, Button>>(workBoardStr);
                            var movesStr = reader.GetString(6);
                            var moves = Serializer.JsonDeserialize<List<Move>>(movesStr);
                            var level = new Level(id, name, rowCount, columnCount, maxMovesToWin, workBoard);
                            // Indexing by Id means a repeated Id would keep the last row read.
                            result[id] = Tuple.Create(level, moves);
                        }
                        catch (Exception e)
                        {
                            // A row that fails to read or deserialize is logged and skipped, so
                            // one bad record does not hide the others.
                            LoggingExtensions.LogWarn(null, "Caught unexpected exception processing level result for record {0}.", e, index);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure of the reader itself ends the loop, but rows already collected are
                    // still returned.
                    LoggingExtensions.LogWarn(null, "Caught unexpected exception processing GetAll for record {0}.", e, index);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets a single level by its name
        /// </summary>
        /// <param name="command">The command for accessing the db</param>
        /// <param name="levelName">Name of the level</param>
        /// <param name="level">The level</param>
        /// <param name="moves">The moves to here</param>
        /// <returns><see langword="true"/> if an acceptable version of the level was found, else <see langword="false"/></returns>
        private static bool TryGetByName(IDbCommand command, string levelName, out Level level, out List<Move> moves)
        {
            command.Parameters.Clear();
            command.CommandText = $@"SELECT Id, Name, RowCount, ColumnCount, MaxMovesToWin, Board, Moves FROM ProceduralLevel WHERE Name=@name AND Solved != 1 LIMIT 1";

            var nameParameter = command.CreateParameter();
            nameParameter.ParameterName = $@"name";
            nameParameter.Value = levelName;
            command.Parameters.Add(nameParameter);

            using (var reader = command.ExecuteReader())
            {
                var index = 0;
                try
                {
                    while (reader.Read())
                    {
                        try
                        {
                            var id = reader.GetInt32(0);
                            var name = reader.GetString(1);
                            var rowCount = reader.GetInt32(2);
                            var columnCount = reader.GetInt32(3);
                            var maxMovesToWin = reader.GetInt32(4);
                            var workBoardStr = reader.GetString(5);
                            var workBoard = Serializer.JsonDeserialize<Dictionary<Location, Button>>(workBoardStr);
                            var movesStr = reader.GetString(6);
                            moves = Serializer.JsonDeserialize<List<Move>>(movesStr);
                            level = new Level(id, name, rowCount, columnCount, maxMovesToWin, workBoard);
                            // The query is limited to one row, so the first row that reads cleanly
                            // is the answer.
                            return true;
                        }
                        catch (Exception e)
                        {
                            // A row that fails to parse falls through to the not-found result
                            // below.
                            LoggingExtensions.LogWarn(null, "Caught unexpected exception processing level result for record {0}.", e, index);
                        }
                    }
                }
                catch (Exception e)
                {
                    LoggingExtensions.LogWarn(null, "Caught unexpected exception processing GetAll for record {0}.", e, index);
                }
            }

            level = null;
            moves = null;
            return false;
        }

        /// <summary>
        /// Gets the total number of solved procedural levels
        /// </summary>
        /// <param name="command">The command for accessing the db</param>
        /// <returns>The number of solved levels in the db</returns>
        private static int GetSolvedCount(IDbCommand command)
        {
            command.Parameters.Clear();
            command.CommandText = "SELECT COUNT(Id) FROM ProceduralLevel WHERE Solved == 1";

            // ExecuteScalar returns an object, so it is turned into text and parsed to an int.
            return int.Parse(command.ExecuteScalar().ToString());
        }

        /// <summary>
        /// Update a procedural <see cref="Level"/> in the database.
        /// </summary>
        /// <param name="command">The command for accessing the db</param>
        /// <param name="level">The level to update</param>
        /// <param name="currentMoves">The moves made so far for this level</param>
        /// <param name="solved">True to indicate the puzzle was solved</param>
        /// <returns>True if the operation is successful.</returns>
        private static bool Update(IDbCommand command, Level level, List<Move> currentMoves, bool solved)
        {
            command.Parameters.Clear();
            // Rows are matched by Name, which is unique, not by Id.
            command.CommandText = "UPDATE ProceduralLevel SET Moves=@moves, Solved=@solved WHERE Name=@name";

            var nameParameter = command.CreateParameter();
            nameParameter.ParameterName = $@"name";
            nameParameter.Value = level.Name;
            command.Parameters.Add(nameParameter);

            var solvedParameter = command.CreateParameter();
            solvedParameter.ParameterName = $@"solved";
            solvedParameter.Value = solved ? 1 : 0;
            command.Parameters.Add(solvedParameter);

            var movesParameter = command.CreateParameter();
            movesParameter.ParameterName = $@"moves";
            // A solved level keeps no moves, so the column is set to an empty string; otherwise
            // the moves are stored as JSON.
            movesParameter.Value = solved ? string.Empty : currentMoves.ToJson();
            command.Parameters.Add(movesParameter);

            // Returns false when no row carries this name.
            return command.ExecuteNonQuery() != 0;
        }

        /// <summary>
        /// Create the specified <see cref="Level"/> in the database.
        /// </summary>
        /// <param name="command">The command for accessing the db</param>
        /// <param name="level">The level to persist</param>
        /// <returns>True if the data was persisted</returns>
        private static bool Create(IDbCommand command, Level level)
        {
            command.Parameters.Clear();
            command.CommandText = "INSERT INTO ProceduralLevel (Name, RowCount, ColumnCount, MaxMovesToWin, Board, Solved, Moves) VALUES(@name, @rowCount, @columnCount, @maxMovesToWin, @board, @solved, @moves)";

            var nameParameter = command.CreateParameter();
            nameParameter.ParameterName = $@"name";
            nameParameter.Value = level.Name;
            command.Parameters.Add(nameParameter);

            var rowCountParameter = command.CreateParameter();
            rowCountParameter.ParameterName = $@"rowCount";
            rowCountParameter.Value = level.RowCount;
            command.Parameters.Add(rowCountParameter);

            var columnCountParameter = command.CreateParameter();
            columnCountParameter.ParameterName = $@"columnCount";
            columnCountParameter.Value = level.ColumnCount;
            command.Parameters.Add(columnCountParameter);

            var maxMovesToWinParameter = command.CreateParameter();
            maxMovesToWinParameter.ParameterName = $@"maxMovesToWin";
            maxMovesToWinParameter.Value = level.MaxMovesToWin;
            command.Parameters.Add(maxMovesToWinParameter);

            var workBoardStr = Serializer.JsonStringify(level.Board, false);
            var boardParameter = command.CreateParameter();
            boardParameter.ParameterName = $@"board";
            boardParameter.Value = workBoardStr;
            command.Parameters.Add(boardParameter);

            var solvedParameter = command.CreateParameter();
            solvedParameter.ParameterName = $@"solved";
            // New levels always start unsolved.
            solvedParameter.Value = 0;
            command.Parameters.Add(solvedParameter);

            var movesParameter = command.CreateParameter();
            movesParameter.ParameterName = $@"moves";
            // New levels start with an empty moves string.
            movesParameter.Value = "";
            command.Parameters.Add(movesParameter);

            // Returns true when the insert added a row.
            return command.ExecuteNonQuery() != 0;
        }

        /// <summary>
        /// Tries the get the latest unsolved level
        /// </summary>
        /// <param name="command">The command for accessing the db</param>
        /// <param name="level">The latest unsolved level</param>
        /// <param name="moves">The latest unsolved level's moves</param>
        /// <returns><see langword="true"/> if an unsolved level was found, else false</returns>
        private static bool TryGetLatestUnsolved(IDbCommand command, out Level level, out List<Move> moves)
        {
            command.Parameters.Clear();
            command.CommandText = "SELECT Id, Name, RowCount, ColumnCount, MaxMovesToWin, Board, Moves FROM ProceduralLevel WHERE Solved != 1 ORDER BY Id desc LIMIT 1";
            using (var reader = command.ExecuteReader())
            {
                var index = 0;
                try
                {
                    while (reader.Read())
                    {
                        try
                        {
                            var id = reader.GetInt32(0);
                            var name = reader.GetString(1);
                            var rowCount = reader.GetInt32(2);
                            var columnCount = reader.GetInt32(3);
                            var maxMovesToWin = reader.GetInt32(4);
                            var workBoardStr = reader.GetString(5);
                            var workBoard = Serializer.JsonDeserialize<Dictionary<Location, Button>>(workBoardStr);
                            var movesStr = reader.GetString(6);
                            moves = Serializer.JsonDeserialize<List<Move>>(movesStr);
                            level = new Level(id, name, rowCount, columnCount, maxMovesToWin, workBoard);
                            // The query is ordered by Id descending and limited to one row, so
                            // this is the unsolved level with the highest Id.
                            return true;
                        }
                        catch (Exception e)
                        {
                            // A row that fails to parse falls through to the not-found result
                            // below.
                            LoggingExtensions.LogWarn(null, "Caught unexpected exception processing level result for record {0}.", e, index);
                        }
                    }
                }
                catch (Exception e)
                {
                    LoggingExtensions.LogWarn(null, "Caught unexpected exception processing GetAll for record {0}.", e, index);
                }
            }

            level = null;
            moves = null;
            return false;
        }
    }
}
