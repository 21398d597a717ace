/*
 * Uses a key-value table for one value, a version number stored as text under the key
 * VersionCacheKey, with the parsed integer cached in DbCache under the same key. TryGetVersion
 * queries the table in a transaction and treats a missing or unparseable value as no version.
 * UpdateVersion clears the cache, sets the new value in it at once and queues the database write
 * on DbTaskQueue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.Extensions;
using UnityEngine;

namespace Assets.Scripts.Persistence
{
    public sealed class StuffBoxDao : AbstractDao
    {
        /// <summary>
        /// Used both as the cache key and as the row key in the StuffBox table.
        /// </summary>
        private static readonly string VersionCacheKey = nameof(StuffBoxDao) + "_Version";

        private static readonly List<string> InternalCacheKeys = new List<string>
        {
            VersionCacheKey
        };

        public StuffBoxDao(Func<IDbConnection> connectionProducer) : base(connectionProducer)
        {
        }

        protected override void InternalCreateTable()
        {
            InTransaction(CreateTable);
        }

        /// <summary>
        /// Hands out a new list on each call, so callers cannot change the stored key list.
        /// </summary>
        protected override List<string> CacheKeys => InternalCacheKeys.ToList();

        public bool TryGetVersion(out int version)
        {
            // int.MinValue marks a missing or unparseable value, so a stored version equal to
            // int.MinValue is also reported as absent.
            var localVersion = int.MinValue;
            var cachedVersion = (int) DbCache.GetOrAdd(VersionCacheKey, InTransaction(command =>
            {
                if (TryGet(command, VersionCacheKey, out var storedVersion))
                {
                    if (int.TryParse(storedVersion, out int versionInt))
                        localVersion = versionInt;
                }

                return localVersion;
            }));

            // A missing or unparseable value yields false with version 0.
            if (cachedVersion == int.MinValue)
            {
                version = 0;
                return false;
            }

            version = cachedVersion;
            return true;
        }

        public void UpdateVersion(int version)
        {
            // We will bypass internal caching and cache directly by the DB store value since we only have one key
            // that is not updated frequently.
            InvalidateCache();
            // The add path and the update path store the same value, so the cache holds version
            // whatever was there before.
            DbCache.AddOrUpdate(VersionCacheKey, version,
                (key, existing) => version);

            // Making sure the data will be written to the underlying database eventually so it lives after restart.
            DbTaskQueue.Enqueue(() => InTransaction(command =>
            {
                // Stored as a decimal string, which TryGetVersion parses back with int.TryParse.
                CreateOrUpdate(command, VersionCacheKey, version.ToString());
            }));
        }

        #region Command Implementations

        private static void CreateTable(IDbCommand command)
        {
            command.Parameters.Clear();
            // Key is the primary key, so each key has at most one row.
            command.CommandText =
                $"CREATE TABLE IF NOT EXISTS StuffBox (Key TEXT NOT NULL PRIMARY KEY, Value TEXT NOT NULL)";
            command.ExecuteNonQuery();
        }

        private static bool TryGet(IDbCommand command, string key, out string value)
        {
            command.Parameters.Clear();
            command.CommandText =
                $"SELECT Value" +
                $" FROM StuffBox" +
                $" WHERE Key=@key";

            var keyParameter = command.CreateParameter();
            keyParameter.ParameterName = "key";
            keyParameter.Value = key;
            command.Parameters.Add(keyParameter);

            using (var reader = command.ExecuteReader())
            {
                try
                {
                    // Only the first row is used. Read errors are logged and reported as not
                    // found, with value set to null.
                    while (reader.Read())
                    {
                        value = reader.GetString(0);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    DaoExtensions.Logger.LogWarn("Caught unexpected exception while processing Get for key {0}.", ex, key);
                }
            }

            value = null;
            return false;
        }

        private static void CreateOrUpdate(IDbCommand command, string key, string value)
        {
            command.Parameters.Clear();
            // Upsert by primary key: for an existing key, the row is replaced.
            command.CommandText = $"INSERT OR REPLACE INTO StuffBox " +
                                  $"(Key, Value) " +
                                  $"VALUES(@key, @value)";

            var keyParameter = command.CreateParameter();
            keyParameter.ParameterName = "key";
            keyParameter.Value = key;
            command.Parameters.Add(keyParameter);

            var valueParameter = command.CreateParameter();
            valueParameter.ParameterName = "value";
            valueParameter.Value = value;
            command.Parameters.Add(valueParameter);

            command.ExecuteNonQuery();
        }

        #endregion
    }
}
