/*
 * Sorts entities into four concurrent queues by kind of change: added, updated, not updated and
 * removed. Several threads can enqueue at once. Each getter returns a snapshot array rather than
 * the live queue. Join and the + operator merge indexes by copying those snapshots in order.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Cyvatra.Libraries.CSharp.Updates.Indexing
{
    public class CyvatraUpdatesIndex<T>
    {
        private readonly ConcurrentQueue<T> wasAdded;
        private readonly ConcurrentQueue<T> wasUpdated;
        private readonly ConcurrentQueue<T> wasNotUpdated;
        private readonly ConcurrentQueue<T> wasRemoved;

        public CyvatraUpdatesIndex()
        {
            wasAdded = new ConcurrentQueue<T>();
            wasUpdated = new ConcurrentQueue<T>();
            wasNotUpdated = new ConcurrentQueue<T>();
            wasRemoved = new ConcurrentQueue<T>();
        }

        /// <summary>
        /// Entries from NotUpdate are not counted, so an index holding only not-updated entities
        /// reports false.
        /// </summary>
        public bool HasUpdates => wasAdded.Any() || wasUpdated.Any() || wasRemoved.Any();

        /// <summary>
        /// ToArray takes a snapshot, so callers can enumerate it while other threads enqueue; later
        /// enqueues do not show up in an array already returned.
        /// </summary>
        public IEnumerable<T> WasAdded => wasAdded.ToArray();

        public IEnumerable<T> WasUpdated => wasUpdated.ToArray();

        public IEnumerable<T> WasNotUpdated => wasNotUpdated.ToArray();

        public IEnumerable<T> WasRemoved => wasRemoved.ToArray();

        /// <summary>
        /// Each access builds a fresh instance, so callers never share or mutate a common empty
        /// index.
        /// </summary>
        public static CyvatraUpdatesIndex<T> Empty => new CyvatraUpdatesIndex<T>();

        public void Add(T entity)
        {
            wasAdded.Enqueue(entity);
        }

        public void Add(IEnumerable<T> entities)
        {
            foreach (var e in entities)
            {
                Add(e);
            }
        }

        public void ClearAdded()
        {
            wasAdded.Clear();
        }

        public void Update(T entity)
        {
            wasUpdated.Enqueue(entity);
        }

        public void Update(IEnumerable<T> entities)
        {
            foreach (var e in entities)
            {
                Update(e);
            }
        }

        public void NotUpdate(T entity)
        {
            wasNotUpdated.Enqueue(entity);
        }

        public void NotUpdate(IEnumerable<T> entities)
        {
            foreach (var e in entities)
            {
                NotUpdate(e);
            }
        }

        public void Remove(T entity)
        {
            wasRemoved.Enqueue(entity);
        }

        public void Remove(IEnumerable<T> entities)
        {
            foreach (var e in entities)
            {
                Remove(e);
            }
        }

        public void ClearRemoved()
        {
            wasRemoved.Clear();
        }

        /// <summary>
        /// Appends the container's snapshots to this index's queues without removing duplicates;
        /// joining the same index twice, or joining an index to itself, doubles its entries.
        /// </summary>
        public void Join(CyvatraUpdatesIndex<T> container)
        {
            Add(container.WasAdded);
            Update(container.WasUpdated);
            NotUpdate(container.WasNotUpdated);
            Remove(container.WasRemoved);
        }

        /// <summary>
        /// Neither operand is changed; for example, left with 2 added and right with 1 added yields
        /// a new index with 3 added, left's first.
        /// </summary>
        public static CyvatraUpdatesIndex<T> operator +(CyvatraUpdatesIndex<T> left, CyvatraUpdatesIndex<T> right)
        {
            var container = new CyvatraUpdatesIndex<T>();

            container.Join(left);
            container.Join(right);

            return container;
        }
    }
}
