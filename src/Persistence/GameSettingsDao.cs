/*
 * Stores a single GameSettings record as JSON in the Settings table, keyed by
 * GameSettings.SettingsType. Get reads through the shared DbCache under one key. On a miss it
 * loads the row inside a transaction, and if no usable row exists it writes the defaults and
 * returns them. Update reads the stored value or the defaults, applies the caller's function,
 * writes the result with INSERT OR REPLACE and then drops the cache entry. The private helpers
 * each clear the parameters and reset CommandText, so they can run one after another on the same
 * command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Assets.Scripts.Core.Serialization;
using Assets.Scripts.Extensions;
using JetBrains.Annotations;

namespace Assets.Scripts.Persistence
{
    public sealed class GameSettingsDao : AbstractDao
    {
        private const string CacheKey = "GameSettingsDao";

        /// <summary>
        /// This is the only key this DAO caches under, so invalidating it leaves other DAOs'
        /// entries alone.
        /// </summary>
        private static readonly List<string> InternalCacheKeys = new List<string>(1)
                                                                 {
                                                                     CacheKey
                                                                 };

        public GameSettingsDao([NotNull] Func<IDbConnection> connectionProducer)
            : base(connectionProducer)
        {
        }

        #region Table

        protected override void InternalCreateTable()
        {
            // The method group binds to the static CreateTable(IDbCommand) below, not to the
            // public parameterless CreateTable of the base class.
            InTransaction(CreateTable);
        }

        #endregion Table

        protected override List<string> CacheKeys => InternalCacheKeys;

        [NotNull]
        public Models.GameSettings Get()
        {
            // ConcurrentDictionary.GetOrAdd can run the factory more than once when several
            // threads miss together, but only one result is stored; InTransaction's lock makes
            // those loads run one after another.
            return (Models.GameSettings) DbCache.GetOrAdd(CacheKey,
                                                          _ => InTransaction(command =>
                                                                             {
                                                                                 if (Get(command, out var result))
                                                                                 {
                                                                                     return result;
                                                                                 }

                                                                                 // The row is missing, empty or could not be parsed,
                                                                                 // so the defaults are saved, and later reads find a
                                                                                 // row.
                                                                                 result = Default();
                                                                                 CreateOrUpdate(command, result);
                                                                                 return result;
                                                                             }));
        }

        public Models.GameSettings Update(Func<Models.GameSettings, Models.GameSettings> updater)
        {
            // Dropping the cache once the row is written makes the next Get reload it.
            var updated = InTransaction(command => Update(command, updater));
            // If the updater or the write throws, this line is never reached and the cached value
            // stays as it was.
            InvalidateCache();
            return updated;
        }

        /// <summary>
        /// Used whenever no stored row can be read, both by Get and by Update.
        /// </summary>
        public static Models.GameSettings Default()
        {
            return new Models.GameSettings(true,
                                            true,
                                            true);
        }

        #region Private

        private static void CreateTable(IDbCommand command)
        {
            command.Parameters.Clear();
            // SettingsType is the primary key, so each settings type has at most one row; IF NOT
            // EXISTS makes repeated calls do nothing.
            command.CommandText = "CREATE TABLE IF NOT EXISTS Settings " +
                                  " (" +
                                  "SettingsType TEXT" +
                                  " NOT NULL PRIMARY KEY," +
                                  "SettingsJson TEXT" +
                                  " NOT NULL" +
                                  ")";
            command.ExecuteNonQuery();
        }

        private static bool Get(IDbCommand command, out Models.GameSettings gameSettings)
        {
            command.Parameters.Clear();
            command.CommandText = "SELECT SettingsJson" +
                                  " FROM Settings" +
                                  " WHERE SettingsType = @type";

            var key = command.CreateParameter();
            key.ParameterName = "type";
            key.Value = Models.GameSettings.SettingsType;

            command.Parameters.Add(key);

            try
            {
                // ExecuteScalar returns the first column of the first row, or null when no row
                // matches, and null fails the string test below.
                var raw = command.ExecuteScalar();

                if (raw is string json &&
                    !string.IsNullOrEmpty(json))
                {
                    gameSettings = Serializer.JsonDeserialize<Models.GameSettings>(json);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Query and JSON errors are only logged and treated like a missing row, so Get
                // then writes the defaults over the row.
                DaoExtensions.Logger.LogWarn("", ex);
            }

            gameSettings = null;
            return false;
        }

        private static Models.GameSettings Update(IDbCommand command, Func<Models.GameSettings, Models.GameSettings> updater)
        {
            // CreateOrUpdate clears the parameters Get added, so the same command can be reused
            // for the write.
            if (!Get(command, out var existing))
            {
                existing = Default();
            }

            // The updater runs inside the transaction and under Lock; its result is both written
            // and returned.
            var updated = updater(existing);

            CreateOrUpdate(command, updated);
            return updated;
        }

        private static int CreateOrUpdate(IDbCommand command, Models.GameSettings settings)
        {
            command.Parameters.Clear();
            // Replaces the row whose SettingsType matches, otherwise inserts one, so a single
            // statement handles both first save and later saves.
            command.CommandText = "INSERT OR REPLACE INTO Settings (SettingsType, SettingsJson) VALUES (@key, @value)";

            var key = command.CreateParameter();
            key.ParameterName = "key";
            key.Value = Models.GameSettings.SettingsType;

            command.Parameters.Add(key);

            var json = Serializer.JsonStringify(settings);

            var value = command.CreateParameter();
            value.ParameterName = "value";
            value.Value = json;

            command.Parameters.Add(value);

            // Returns the affected row count; the callers shown ignore it.
            return command.ExecuteNonQuery();
        }

        #endregion Private
    }
}
