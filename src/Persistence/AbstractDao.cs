/*
 * Runs database work for a data-access class through one connection per thread, each made lazily
 * by the supplied producer. All subclasses share a static string-keyed cache and one lazily
 * created single-threaded pool. Each subclass names its own cache keys, so CreateTable and
 * InvalidateCache drop only its own entries. InTransaction holds this instance's Lock while it
 * checks validity, opens a transaction and a command, runs the caller's query and commits unless
 * told not to. Dispose clears the valid flag under the same lock and closes every connection any
 * thread created.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using Assets.Scripts.Core.Threading;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.Persistence
{
    public abstract class AbstractDao : IDisposable
    {
        /// <summary>
        /// Static, so every DAO type shares the one pool, and it is built only on the first read of
        /// DbTaskQueue.
        /// </summary>
        protected static readonly Lazy<SingleThreadedThreadPool> LazyDbTaskQueue =
            new Lazy<SingleThreadedThreadPool>(() => new SingleThreadedThreadPool());

        /// <summary>
        /// Every subclass writes into this one dictionary, so two subclasses using the same key
        /// would read each other's values.
        /// </summary>
        protected static readonly ConcurrentDictionary<string, object> DbCache =
            new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Set false only in Dispose under Lock, and InTransaction reads it under the same lock, so
        /// no transaction can begin after disposal.
        /// </summary>
        private bool _valid;

        protected readonly object Lock = new object();

        private readonly ThreadLocal<IDbConnection> _connections;

        protected AbstractDao([NotNull] Func<IDbConnection> connectionProducer)
        {
            if (connectionProducer == null)
            {
                throw new ArgumentNullException(nameof(connectionProducer));
            }

            // Passing true for trackAllValues lets Dispose enumerate the connection of every
            // thread. The producer runs at most once per thread, on that thread's first read of
            // Value.
            _connections = new ThreadLocal<IDbConnection>(connectionProducer, true);
            _valid = true;
        }

        /// <summary>
        /// Public accessor for the db queue. Generally used for clean up operations.
        /// </summary>
        public static SingleThreadedThreadPool DbTaskQueue => LazyDbTaskQueue.Value;

        #region Table

        public void CreateTable()
        {
            // Cached entries are dropped before the table is created, so later reads go back to
            // the table instead of a stale cache.
            InvalidateCache();
            InternalCreateTable();
        }

        protected abstract void InternalCreateTable();

        #endregion

        #region Cache

        protected abstract List<string> CacheKeys { get; }

        /// <summary>
        /// Returns false if any key had no cached entry. Because &amp;= does not short-circuit,
        /// every key is still removed: with keys A (cached) and B (not cached) the result is true
        /// &amp; true &amp; false = false.
        /// </summary>
        protected virtual bool InvalidateCache()
        {
            var result = true;

            foreach (string key in CacheKeys)
            {
                result &= DbCache.TryRemove(key, out object _);
            }

            return result;
        }

        #endregion Cache

        #region Transaction Helpers

        public static void DrainTaskQueue()
        {
            // Yields until the pool's Count reads zero. Reading DbTaskQueue here builds the pool
            // if it does not exist yet.
            while (DbTaskQueue.Count != 0)
            {
                Thread.Yield();
            }
        }

        /// <summary>
        /// Boilerplate-y transaction runner.
        /// </summary>
        protected T InTransaction<T>([NotNull] Func<IDbCommand, T> query, bool commit = true)
        {
            // The lock belongs to this instance, so transactions on one DAO run one at a time
            // across threads even though each thread has its own connection.
            lock (Lock)
            {
                if (!_valid)
                {
                    throw new ArgumentException("Currently not valid.");
                }

                T result;

                // If query throws, Commit is never reached and the exception propagates once both
                // using blocks have disposed the command and the transaction.
                using (var transaction = _connections.Value.BeginTransaction())
                {
                    using (var command = _connections.Value.CreateCommand())
                    {
                        result = query(command);
                    }

                    if (commit)
                    {
                        transaction.Commit();
                    }
                }

                return result;
            }
        }

        protected void InTransaction([NotNull] Action<IDbCommand> query, bool commit = true)
        {
            // The action is wrapped in a Func that returns a dummy true, so the generic overload
            // handles the lock, the validity check and the commit.
            InTransaction(command =>
                          {
                              query(command);
                              return true;
                          }, commit);
        }

        #endregion Helpers

        #region Disposal

        public void Dispose()
        {
            lock (Lock)
            {
                // Cleared first, so a thread waiting on Lock throws in InTransaction instead of
                // reaching a disposed connection.
                _valid = false;

                foreach (var connection in _connections.Values)
                {
                    connection?.Dispose();
                }

                _connections?.Dispose();
            }
        }

        #endregion Disposal
    }
}
