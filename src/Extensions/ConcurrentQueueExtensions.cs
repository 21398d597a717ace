/*
 * Adds Clear to ConcurrentQueue: items are dequeued one by one until TryDequeue fails, and a null
 * queue does nothing.
 */
using System.Collections.Concurrent;

namespace Assets.Scripts.Extensions
{
    public static class ConcurrentQueueExtensions
    {
        public static void Clear<T>(this ConcurrentQueue<T> queue)
        {
            if (queue == null) {
                return;
            }

            while (queue.TryDequeue(out _)) {
            }
        }
    }
}
