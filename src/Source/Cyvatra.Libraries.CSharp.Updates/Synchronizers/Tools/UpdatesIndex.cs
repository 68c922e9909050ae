/*
 * Collects synchronization outcomes per entity in four concurrent queues: added, updated with
 * changes, not updated and removed. Writers enqueue through the interface methods, possibly from
 * several threads. Readers get an array snapshot, so later enqueues do not change a collection
 * already returned. Each category can be cleared on its own. New instances come only from Empty.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Tools;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;

public class UpdatesIndex<T> : IUpdatesIndex<T> where T : class
{
    private readonly ConcurrentQueue<T> _wasAdded;
    private readonly ConcurrentQueue<EntityChanges<T>> _wasUpdatedWithChanges;
    private readonly ConcurrentQueue<T> _wasNotUpdated;
    private readonly ConcurrentQueue<T> _wasRemoved;

    private UpdatesIndex()
    {
        _wasAdded = new ConcurrentQueue<T>();
        _wasUpdatedWithChanges = new ConcurrentQueue<EntityChanges<T>>();
        _wasNotUpdated = new ConcurrentQueue<T>();
        _wasRemoved = new ConcurrentQueue<T>();
    }

    /// <summary>
    /// Each access creates a fresh index, so two reads of Empty never share state.
    /// </summary>
    public static IUpdatesIndex<T> Empty => new UpdatesIndex<T>();

    /// <summary>
    /// The snapshot keeps enqueue order; the same entity enqueued twice appears twice.
    /// </summary>
    IReadOnlyCollection<T> IUpdatesIndex<T>.WasAdded => _wasAdded.ToArray();
    IReadOnlyCollection<EntityChanges<T>> IUpdatesIndex<T>.WasUpdatedWithChanges => _wasUpdatedWithChanges.ToArray();
    IReadOnlyCollection<T> IUpdatesIndex<T>.WasNotUpdated => _wasNotUpdated.ToArray();
    IReadOnlyCollection<T> IUpdatesIndex<T>.WasRemoved => _wasRemoved.ToArray();

    void IUpdatesIndex<T>.Add(params T[] entities)
    {
        foreach (var entity in entities)
        {
            _wasAdded.Enqueue(entity);
        }
    }
    void IUpdatesIndex<T>.ClearAdded()
    {
        // Clearing affects only this category; the other three queues keep their entries.
        _wasAdded.Clear();
    }
    void IUpdatesIndex<T>.Update(EntityChanges<T> changes)
    {
        _wasUpdatedWithChanges.Enqueue(changes);
    }
    void IUpdatesIndex<T>.ClearUpdated()
    {
        _wasUpdatedWithChanges.Clear();
    }
    void IUpdatesIndex<T>.Remove(params T[] entities)
    {
        foreach (var entity in entities)
        {
            _wasRemoved.Enqueue(entity);
        }
    }
    void IUpdatesIndex<T>.ClearRemoved()
    {
        _wasRemoved.Clear();
    }
    void IUpdatesIndex<T>.NotUpdate(params T[] entities)
    {
        foreach (var entity in entities)
        {
            _wasNotUpdated.Enqueue(entity);
        }
    }
    void IUpdatesIndex<T>.ClearNotUpdated()
    {
        _wasNotUpdated.Clear();
    }
}
