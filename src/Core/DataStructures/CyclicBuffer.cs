/*
 * Stores up to capacity items in a fixed array used as a ring. _oldest marks the slot of the
 * oldest item, and each new item goes Count slots after it. Once the buffer is full, Add
 * overwrites the oldest slot and advances _oldest, so only the most recent capacity items remain.
 * The indexer turns a position into an age counted from the oldest item, reversed for Prepend.
 */
using System.Collections;
using System.Collections.Generic;

namespace Assets.Scripts.Core.DataStructures
{
    /// <summary>
    /// A fixed-capacity buffer. With Append the oldest item is at 0 and the newest at Count - 1;
    /// with Prepend the newest is at 0. A full buffer drops its oldest item.
    /// </summary>
    public sealed class CyclicBuffer<T> : IEnumerable<T>
    {
        private readonly T[] _items;
        private readonly BufferAddMethod _addMethod;
        private int _oldest;

        public CyclicBuffer(int capacity, BufferAddMethod addMethod)
        {
            _items = new T[capacity];
            _addMethod = addMethod;
        }

        public int Count { get; private set; }

        public T this[int index]
        {
            get
            {
                if (index < 0 || Count <= index) {
                    throw new System.ArgumentOutOfRangeException(nameof(index));
                }

                // Example with capacity 3: after adding a, b, c, d the array holds d, b, c and
                // _oldest is 1. Append index 0 is age 0, slot 1, giving b; Prepend index 0 is age
                // 2, slot 0, giving d.
                var age = _addMethod == BufferAddMethod.Append ? index : Count - 1 - index;
                return _items[(_oldest + age) % _items.Length];
            }
        }

        public void Add(T item)
        {
            if (Count < _items.Length) {
                _items[(_oldest + Count) % _items.Length] = item;
                Count++;
                return;
            }

            _items[_oldest] = item;
            _oldest = (_oldest + 1) % _items.Length;
        }

        public void Clear()
        {
            Count = 0;
            // Resetting Count and _oldest is enough to empty the buffer: slots past Count are
            // never read and are overwritten by later Adds.
            _oldest = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (var i = 0; i < Count; i++) {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
