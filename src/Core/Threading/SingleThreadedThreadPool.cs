using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Assets.Scripts.Core.Threading
{
    /// <summary>
    /// Runs queued actions in order on one background thread. An action that throws is logged and
    /// the queue goes on.
    /// </summary>
    public sealed class SingleThreadedThreadPool : IDisposable
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private int _count;

        public SingleThreadedThreadPool()
        {
            new Thread(Run) { IsBackground = true, Name = nameof(SingleThreadedThreadPool) }.Start();
        }

        /// <summary>
        /// Queued actions plus the one that is running.
        /// </summary>
        public int Count => Volatile.Read(ref _count);

        public void Enqueue(Action action)
        {
            Interlocked.Increment(ref _count);
            try {
                _queue.Add(action);
            }
            catch {
                Interlocked.Decrement(ref _count);
                throw;
            }
        }

        private void Run()
        {
            foreach (var action in _queue.GetConsumingEnumerable()) {
                try {
                    action();
                }
                catch (Exception e) {
                    Console.Error.WriteLine($"{nameof(SingleThreadedThreadPool)}: {e}");
                }
                finally {
                    Interlocked.Decrement(ref _count);
                }
            }
        }

        public void Dispose()
        {
            _queue.CompleteAdding();
        }
    }
}
