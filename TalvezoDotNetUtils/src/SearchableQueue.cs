/*
 * Thread-safe FIFO queue with key lookup. Beside the Queue it keeps a case-insensitive count for
 * each key, updated under one lock together with the queue on enqueue, dequeue and clear, so
 * Exists can answer without scanning. Keys come from GetKey, and an item must return the same key
 * when dequeued as when enqueued.
 */
using System;
using System.Collections.Generic;
using Talvezo.DotNet.Utils.Interface;

namespace Talvezo.DotNet.Utils
{
    public class SearchableQueue<T> where T : ISearchableItem
    {
        /// <summary>
        /// Maps each key to its number of queued items, e.g. enqueuing keys "A" and "a" gives one
        /// entry with count 2.
        /// </summary>
        private readonly Dictionary<string, int> _index;

        private readonly Queue<T> _queue;

        private readonly object _lock = new();


        public SearchableQueue() 
        {
            _queue = new();
            _index = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        }

        public T Peek()
        {
            lock (_lock)
            {
                // Throws InvalidOperationException on an empty queue, like Queue itself.
                return _queue.Peek();
            }
        }

        public T Dequeue()
        {
            lock (_lock)
            {
                // An empty queue throws here, before the index is touched.
                var item = _queue.Dequeue();
                var key = item.GetKey();
                // Each key counts its queued items, so it stays while another item with it waits.
                if (--_index[key] == 0)
                {
                    _index.Remove(key);
                }
                return item;
            }
        }

        public void Enqueue(T item)
        {
            lock (_lock)
            {
                // A key that is already there is counted once more, and the item is still queued.
                var key = item.GetKey();
                _index.TryGetValue(key, out var count);
                _index[key] = count + 1;
                _queue.Enqueue(item);
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _queue.Clear();
                // Both are cleared under the lock so the counts never disagree with the queue.
                _index.Clear();
            }
        }

        public int Count()
        {
            lock (_lock)
            {
                return _queue.Count;
            }
        }

        public bool IsEmpty()
        {
            lock (_lock)
            {
                return _queue.Count == 0;
            }
        }

        public bool Exists(string key)
        {
            lock (_lock)
            {
                // Matching ignores case through the invariant culture.
                return _index.ContainsKey(key);
            }
        }
    }
}
