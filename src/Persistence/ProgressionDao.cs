/*
 * Keeps each level's progression state in a LevelProgression table and in an in-memory dictionary
 * held in DbCache, which is loaded from the table on first access and afterwards serves every
 * public read. Writes edit that dictionary and pass it through EnsureProgress, which opens the row
 * of LevelsPerRow levels holding the first unsolved level and foreshadows the row after it. The
 * result goes into the cache at once, and only the changed entries are queued on DbTaskQueue for a
 * later transaction. Table creation seeds a Locked entry for every level with an id that LevelDao
 * returns, then applies the same row rule directly through the command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.Core.Serialization;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;

namespace Assets.Scripts.Persistence
{
    public sealed class ProgressionDao : AbstractDao
    {
        /// <summary>
        /// Callback for CreateOrUpdate: it receives a level's cached progression and returns true
        /// to have the out value stored in its place, or false to keep the cached one.
        /// </summary>
        public delegate bool UpdateFunction(int levelId, LevelProgression found, out LevelProgression updated);

        /// <summary>
        /// Row size used by EnsureProgress, counted by position in the sorted id list rather than
        /// by id value, so gaps between ids do not change which levels share a row.
        /// </summary>
        public static readonly int LevelsPerRow = 5;

        /// <summary>
        /// The single cache entry, which holds the whole levelId-to-progression dictionary.
        /// </summary>
        private const string CacheKey = nameof(ProgressionDao);

        private static readonly List<string> InternalCacheKeys = new List<string>(1) { CacheKey };

        public ProgressionDao(Func<IDbConnection> connectionProducer) : base(connectionProducer)
        {
        }

        /// <summary>
        /// Ids of the cached dictionary in ascending order; the next-level search works on
        /// positions in this list.
        /// </summary>
        private List<int> OrderedLevels => InternalGetAll().Keys.Distinct().OrderBy(a => a).ToList();

        protected override void InternalCreateTable()
        {
            InTransaction(CreateTable);
        }

        /// <summary>
        /// Runs the seeding step in its own transaction; it writes straight to the table and does
        /// not touch the cached dictionary.
        /// </summary>
        public void CreateProgressionsForAllLevels()
        {
            InTransaction(CreateProgressionsForAllLevels);
        }

        protected override List<string> CacheKeys => InternalCacheKeys;

        /// <summary>
        /// Public readers should use this copy, because edits to the dictionary returned by
        /// InternalGetAll would change the cache without being persisted.
        /// </summary>
        public Dictionary<int, LevelProgression> GetAll() => InternalGetAll().ToDictionary();

        // Returns the cached collection, to be extra careful use the GetAll method which returns a new instance.
        private Dictionary<int, LevelProgression> InternalGetAll() =>
            (Dictionary<int, LevelProgression>) DbCache.GetOrAdd(CacheKey, _ => InTransaction(GetAll, false));

        /// <summary>
        /// Reads from the cache only, so a level with no row, or whose row failed to parse at load,
        /// gives false.
        /// </summary>
        public bool TryGet(int levelId, out LevelProgression levelProgression)
        {
            return InternalGetAll().TryGetValue(levelId, out levelProgression);
        }

        /// <summary>
        /// Searches forward from the level after currentLevelId, then wraps to the start, and never
        /// returns currentLevelId itself. Only levels of the given availability match. Example:
        /// levels 1..10, current 7, Available {3, 9} gives 9; with only {3} it gives 3.
        /// </summary>
        public bool TryGetNextLevel(int currentLevelId, out int nextLevelId, out LevelProgression nextLevelProgression, LevelAvailability availability = LevelAvailability.Available)
        {
            var orderedLevels = OrderedLevels;
            // A current id that is not in the cache gives index -1, and the method then returns
            // false with 0 and null.
            var index = orderedLevels.IndexOf(currentLevelId);
            if (index < 0)
            {
                nextLevelId = 0;
                nextLevelProgression = null;
                return false;
            }

            var dict = InternalGetAll();
            // First pass covers the levels after the current one, up to the end of the list.
            for (var i = index + 1; i < orderedLevels.Count; i++)
            {
                var id = orderedLevels[i];
                if (dict.TryGetValue(id, out var progression) && progression.Availability == availability)
                {
                    nextLevelId = id;
                    nextLevelProgression = progression;
                    return true;
                }
            }

            // Second pass wraps around to the levels before the current one and stops short of
            // index, so the current level is never returned.
            for (var i = 0; i < index; i++)
            {
                var id = orderedLevels[i];
                if (dict.TryGetValue(id, out var progression) && progression.Availability == availability)
                {
                    nextLevelId = id;
                    nextLevelProgression = progression;
                    return true;
                }
            }

            // No other level has the requested availability, which includes the case where the
            // current level is the only one.
            nextLevelId = 0;
            nextLevelProgression = null;
            return false;
        }

        public void CreateOrUpdate(int levelId, LevelProgression levelProgression)
        {
            // Wraps the single entry so it takes the bulk path with no update function, meaning
            // the given value replaces any cached one.
            var levelProgressions = new Dictionary<int, LevelProgression>(1) { { levelId, levelProgression } };
            CreateOrUpdate(levelProgressions);
        }

        public void CreateOrUpdate(Dictionary<int, LevelProgression> levelProgressions, UpdateFunction update = null)
        {
            var cachedProgressions = InternalGetAll();
            // We check for differences with a copy rather than the underlying data since the underlying data
            // may have been updated while processing in the async. thread and we wouldn't detect the differences.
            var initial = cachedProgressions.ToDictionary();
            // With an update function, each entry is offered to it when the level is already
            // cached and inserted as given when it is not. If levelProgressions is null, the
            // function runs over a copy of every cached entry, so the cache can be changed while
            // looping.
            if (update != null)
                foreach (var (id, updatedProgression) in levelProgressions ?? cachedProgressions.ToDictionary())
                {
                    if (cachedProgressions.TryGetValue(id, out var progression))
                    {
                        if (update(id, progression, out var updated))
                            cachedProgressions[id] = updated;
                    }
                    else
                    {
                        cachedProgressions[id] = updatedProgression;
                    }
                }
            else if (levelProgressions != null)
                foreach (var (id, newProgression) in levelProgressions)
                {
                    // Without an update function, the passed values overwrite or add entries
                    // directly; null input with no function does nothing.
                    cachedProgressions[id] = newProgression;
                }
            else
                return;

            // Skips EnsureProgress and the database when the edits left the dictionary equal to
            // the snapshot, for example when update returned false for every level.
            if (cachedProgressions.ContentEquals(initial))
                return;

            PersistAndEnsureProgress(initial, cachedProgressions);
        }

        /// <summary>
        /// For a level that is not cached, nothing happens and update is not called. Otherwise the
        /// returned value always goes through PersistAndEnsureProgress, which returns early when
        /// nothing differs.
        /// </summary>
        public void Update(int levelId, Func<LevelProgression, LevelProgression> update)
        {
            var cachedProgressions = InternalGetAll();
            // We check for differences with a copy rather than the underlying data since the underlying data
            // may have been updated while processing in the async. thread and we wouldn't detect the differences.
            var initial = cachedProgressions.ToDictionary();
            if (!cachedProgressions.TryGetValue(levelId, out var progression))
                return;

            var newProgression = update(progression);
            cachedProgressions[levelId] = newProgression;
            PersistAndEnsureProgress(initial, cachedProgressions);
        }

        public bool Delete(int levelId)
        {
            // Removes the level from the cache right away and queues the table delete. The result
            // tells whether the level was cached, not whether a row was deleted.
            var found = InternalGetAll().Remove(levelId);
            DbTaskQueue.Enqueue(() => InTransaction(command => Delete(command, levelId)));
            return found;
        }

        public int DeleteAll()
        {
            // Clears the cache before deleting so the next read reloads from the now empty table;
            // unlike other writes, this delete runs synchronously.
            InvalidateCache();
            return InTransaction(DeleteAll);
        }

        private void PersistAndEnsureProgress(Dictionary<int, LevelProgression> initial, Dictionary<int, LevelProgression> existingProgressions)
        {
            // EnsureProgress may add unlocked or foreshadowed entries on top of the caller's
            // edits, so the difference is taken against that final state rather than the edited
            // dictionary.
            var final = EnsureProgress(existingProgressions);
            var changedLevelProgressions = initial.Difference(final);
            if (changedLevelProgressions.Count == 0)
                return;

            // Immediately update internal cache, to make sure consumers are seeing the newest state.
            DbCache.TryUpdate(CacheKey, final, existingProgressions);

            // Dispatch a fire and forget task to update database. Eventual consistency should be ok for most cases,
            // no need to wait for it to finish. Also this allows to batch changes under a transaction.
            DbTaskQueue.Enqueue(() => InTransaction(command =>
            {
                // When the queue runs it, the closure writes the captured changed entries in one
                // transaction.
                foreach (var (id, progression) in changedLevelProgressions)
                    CreateOrUpdate(command, id, progression);
            }));
        }

        /// <summary>
        /// Example with ids 1..12 where 1..7 are Solved: the count stops at 7 and rounds down to 5,
        /// so positions 5..9 (ids 6..10) form the open row and positions 10..14 (ids 11, 12) form
        /// the next row. Ids 6 and 7 stay Solved, and 8..10 become Available with empty progress
        /// unless already Available. Ids 11 and 12 become Foreshadowed unless they are Available or
        /// Solved.
        /// </summary>
        private static Dictionary<int, LevelProgression> EnsureProgress(Dictionary<int, LevelProgression> currentLevelProgressions)
        {
            var orderedLevels = currentLevelProgressions.Keys.Distinct().OrderBy(a => a).ToList();

            // Find first unsolved level index
            var firstUnsolved = 0;
            for (var i = 0; i < orderedLevels.Count; i++)
            {
                var id = orderedLevels[i];
                var levelProgression = currentLevelProgressions[id];
                // A null entry ends the solved streak just like any non-Solved one; when every
                // level is solved, the count equals the list length.
                if (levelProgression == null || levelProgression.Availability != LevelAvailability.Solved)
                    break;
                firstUnsolved++;
            }

            // Round index to multiple rows and find first one of the row, but never exceed size of level list.
            firstUnsolved = firstUnsolved / LevelsPerRow * LevelsPerRow;

            // When every level is solved and the count is a multiple of LevelsPerRow, the start
            // lands past the end, and the bounds checks below leave both lists empty.
            var availableLevels = new List<int>(LevelsPerRow);
            var foreshadowedLevels = new List<int>(LevelsPerRow);
            for (var i = firstUnsolved; i < firstUnsolved + LevelsPerRow; i++)
            {
                if (0 <= i && i < orderedLevels.Count)
                    availableLevels.Add(orderedLevels[i]);
            }

            for (var i = firstUnsolved + LevelsPerRow; i < firstUnsolved + 2 * LevelsPerRow; i++)
            {
                if (0 <= i && i < orderedLevels.Count)
                    foreshadowedLevels.Add(orderedLevels[i]);
            }

            // Only the levels that need changing are collected here; levels outside the two rows
            // are left as they are.
            var freshProgressions = new Dictionary<int, LevelProgression>(availableLevels.Count + foreshadowedLevels.Count);
            foreach (var id in availableLevels)
            {
                // Check if there is currently no progression for that level.
                // Or if it has one that is not `available` or `solved` yet. If so, we fix it anyway.
                if (!currentLevelProgressions.TryGetValue(id, out var currentLevelProgression) ||
                    (currentLevelProgression.Availability != LevelAvailability.Available &&
                     currentLevelProgression.Availability != LevelAvailability.Solved))
                {
                    freshProgressions.Add(id, LevelProgression.Empty(LevelAvailability.Available));
                }
            }

            // Entries for the following row are produced as Foreshadowed, unless they are already
            // `available` or `solved`, so that their progress is kept.
            foreach (var id in foreshadowedLevels)
            {
                // The null-conditional checks let a null entry in the next row be replaced by a
                // Foreshadowed one.
                if (!currentLevelProgressions.TryGetValue(id, out var currentLevelProgression) ||
                    (currentLevelProgression?.Availability != LevelAvailability.Available &&
                     currentLevelProgression?.Availability != LevelAvailability.Solved))
                {
                    freshProgressions.Add(id, LevelProgression.Empty(LevelAvailability.Foreshadowed));
                }
            }

            // Merge combines the current entries with freshProgressions; both callers compare the
            // result with their starting state to find what to write.
            return currentLevelProgressions.Merge(freshProgressions);
        }

        #region Command Implementations

        /// <summary>
        /// Creates the table if needed, then seeds progressions with the same command, so a freshly
        /// created table is already filled for existing levels.
        /// </summary>
        private static void CreateTable(IDbCommand command)
        {
            command.Parameters.Clear();
            command.CommandText =
                $"CREATE TABLE IF NOT EXISTS LevelProgression " +
                $"(LevelId INTEGER NOT NULL PRIMARY KEY," +
                $"Progression TEXT NOT NULL)";
            command.ExecuteNonQuery();

            CreateProgressionsForAllLevels(command);
        }

        internal static void CreateProgressionsForAllLevels(IDbCommand command)
        {
            // Reads levels and existing rows through the same command; the dictionary from GetAll
            // is a local one, not the cached dictionary.
            var levels = LevelDao.GetAll(command);
            var levelProgressions = GetAll(command);
            foreach (var level in levels)
            {
                // Levels without an id cannot be keyed and are skipped.
                if (!level.Id.HasValue)
                    continue;
                
                var id = level.Id.Value;
                if (levelProgressions.ContainsKey(id))
                    continue;

                // New levels start Locked and are written at once; the local dictionary is updated
                // too, so that EnsureProgress sees them.
                var newLevelProgression = LevelProgression.Empty(LevelAvailability.Locked);
                CreateOrUpdate(command, id, newLevelProgression);
                levelProgressions[id] = newLevelProgression;
            }

            // Applies the row rule to the full set and writes only the entries that Difference
            // reports.
            var progressions = EnsureProgress(levelProgressions);
            var changedLevelProgressions = levelProgressions.Difference(progressions);
            
            if (changedLevelProgressions.Count == 0)
                return;

            foreach (var (id, progression) in changedLevelProgressions)
                CreateOrUpdate(command, id, progression);
        }

        private static Dictionary<int, LevelProgression> GetAll(IDbCommand command)
        {
            command.Parameters.Clear();
            // SELECT * relies on the column order from CreateTable: LevelId at index 0 and the
            // Progression JSON at index 1.
            command.CommandText = $"SELECT * FROM LevelProgression ORDER BY LevelId ASC";

            var levelProgressions = new Dictionary<int, LevelProgression>();
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    // A row that cannot be read or deserialized is logged and left out, so that
                    // level looks unseeded to callers.
                    try
                    {
                        var levelId = reader.GetInt32(0);
                        var levelProgression = Serializer.JsonDeserialize<LevelProgression>(reader.GetString(1));
                        levelProgressions.Add(levelId, levelProgression);
                    }
                    catch (Exception ex)
                    {
                        DaoExtensions.Logger.LogWarn("Caught unexpected exception processing level progression result.", ex);
                    }
                }
            }

            return levelProgressions;
        }

        private static bool Get(IDbCommand command, int levelId, out LevelProgression levelProgression)
        {
            command.Parameters.Clear();
            command.CommandText =
                $"SELECT Progression" +
                $" FROM LevelProgression" +
                $" WHERE LevelId = @levelId" +
                $" LIMIT 1";

            var parameterId = command.CreateParameter();
            parameterId.ParameterName = "levelId";
            parameterId.Value = levelId;
            command.Parameters.Add(parameterId);

            try
            {
                // A missing row, a NULL or an empty string all fall through to false; a
                // deserialization error is logged and also gives false.
                if (command.ExecuteScalar() is string levelProgressionJson && !string.IsNullOrEmpty(levelProgressionJson))
                {
                    levelProgression = Serializer.JsonDeserialize<LevelProgression>(levelProgressionJson);
                    return true;
                }
            }
            catch (Exception ex)
            {
                DaoExtensions.Logger.LogWarn("", ex);
            }

            levelProgression = null;
            return false;
        }

        private static void CreateOrUpdate(IDbCommand command, int levelId, LevelProgression levelProgression)
        {
            command.Parameters.Clear();
            // INSERT OR REPLACE keyed on the LevelId primary key makes this serve both as insert
            // and as update.
            command.CommandText = $"INSERT OR REPLACE INTO LevelProgression (LevelId, Progression) VALUES(@levelId,@progression)";

            var idParameter = command.CreateParameter();
            idParameter.ParameterName = "levelId";
            idParameter.Value = levelId;
            command.Parameters.Add(idParameter);

            var progressionJson = Serializer.JsonStringify(levelProgression, false);
            var progressionParameter = command.CreateParameter();
            progressionParameter.ParameterName = "progression";
            progressionParameter.Value = progressionJson;
            command.Parameters.Add(progressionParameter);

            command.ExecuteNonQuery();
        }

        private static bool Delete(IDbCommand command, int levelId)
        {
            command.Parameters.Clear();
            command.CommandText = $"DELETE FROM LevelProgression WHERE LevelId=@levelId";

            var idParameter = command.CreateParameter();
            idParameter.ParameterName = "levelId";
            idParameter.Value = levelId;
            command.Parameters.Add(idParameter);

            // True when at least one row was removed.
            return command.ExecuteNonQuery() != 0;
        }

        private static int DeleteAll(IDbCommand command)
        {
            command.Parameters.Clear();
            command.CommandText = $"DELETE FROM LevelProgression";
            // Returns the number of deleted rows.
            return command.ExecuteNonQuery();
        }

        #endregion
    }
}
