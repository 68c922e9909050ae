/*
 * Synchronizes imported entities against stored ones group by group. Both sides are split into
 * dictionaries keyed by the compiled group key selector. Each import group goes to an inner
 * CollectionsSynchronizer with its matching stored group, and the results are merged into one
 * updates index. Stored groups that no import group matched are queued for removal only in full
 * import mode. The DbContext overloads first load the stored side untracked, filtered to the
 * import's group keys only in partial mode, and the remove methods build an index holding removals
 * alone.
 */
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Settings;
using Microsoft.EntityFrameworkCore;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Groups;

using System.Linq.Expressions;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Groups;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Tools;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;

public class GroupsSynchronizer<TEntity, TGroupKey, TKey>
    where TEntity : class
{
    /// <summary>
    /// Supplies the group key expression and is also handed to the inner collection synchronizer as
    /// its adapter.
    /// </summary>
    private readonly IGroupsAtomicSynchronizeAdapter<TEntity, TGroupKey, TKey> _adapter;

    private readonly CollectionsSynchronizer<TEntity, TKey> _synchronizer;
    /// <summary>
    /// Compiled once from the adapter's expression for in-memory grouping; database filters keep
    /// using the uncompiled expression so EF can translate it.
    /// </summary>
    private readonly Func<TEntity, TGroupKey> _groupKeySelector;

    private GroupsSynchronizerSettings _settings;
    
    internal GroupsSynchronizer(
        IGroupsAtomicSynchronizeAdapter<TEntity, TGroupKey, TKey> adapter, 
        Action<GroupsSynchronizerSettings>? setupAction = null)
    {
        _adapter = adapter;
        _synchronizer = new CollectionsSynchronizer<TEntity, TKey>(adapter);
        _groupKeySelector = adapter.GroupKeySelector.Compile();

        // Assigned before setupAction runs, so the action always receives a non-null settings
        // object to change.
        Settings = new();

        if (setupAction is not null)
        {
            setupAction(Settings);
        }
    }
    
    public GroupsSynchronizerSettings Settings
    {
        get => _settings;
        set
        {
            if (value is null)
            {
                throw new ArgumentNullException($"Cannot assign null to {nameof(Settings)}");
            }

            _settings = value;
        }
    }
    
    public IUpdatesIndex<TEntity> Sync(
        IEnumerable<TEntity> import, IEnumerable<TEntity> stored)
    {
        Dictionary<KeyContainer<TGroupKey>, IEnumerable<TEntity>> groupedImport
            = GroupEntities(import);
        
        Dictionary<KeyContainer<TGroupKey>, IEnumerable<TEntity>> groupedStored
            = GroupEntities(stored);
        
        return Sync(groupedImport, groupedStored);
    }

    public Task<IUpdatesIndex<TEntity>> SyncAsync(
        IEnumerable<TEntity> import, DbContext context)
    {
        Dictionary<KeyContainer<TGroupKey>, IEnumerable<TEntity>> groupedImport
            = GroupEntities(import);
        
        return SyncAsync(groupedImport, context);
    }

    private async Task<IUpdatesIndex<TEntity>> SyncAsync(
        IReadOnlyDictionary<KeyContainer<TGroupKey>, IEnumerable<TEntity>> import, DbContext context)
    {
        // Each group contributes its distinct keys, and since a group's entities share one key
        // this gives one key per group; for example, groups A with 3 entities and B with 1 yield
        // [A, B].
        TGroupKey[] keys = import
            .SelectMany(e => e.Value.Select(b => _groupKeySelector(b)).Distinct())
            .ToArray();
        
        TEntity[] stored = await LoadStoredAsync(keys, context);

        Dictionary<KeyContainer<TGroupKey>, IEnumerable<TEntity>> preparedStored
            = GroupEntities(stored);

        return Sync(import, preparedStored);
    }

    public IUpdatesIndex<TEntity> Sync(
        IReadOnlyDictionary<TGroupKey, IEnumerable<TEntity>> import, IEnumerable<TEntity> stored)
    {
        // Wraps each caller-supplied key in KeyContainer with the same comparator GroupEntities
        // uses, so both sides are matched the same way.
        Dictionary<KeyContainer<TGroupKey>, IEnumerable<TEntity>> groupedImport
            = import.ToDictionary(e => new KeyContainer<TGroupKey>(e.Key), e => e.Value, new KeyContainer<TGroupKey>.Comparator());
        
        Dictionary<KeyContainer<TGroupKey>, IEnumerable<TEntity>> groupedStored
            = GroupEntities(stored);
        
        return Sync(groupedImport, groupedStored);
    }
    
    public async Task<IUpdatesIndex<TEntity>> SyncAsync(
        IReadOnlyDictionary<TGroupKey, IEnumerable<TEntity>> import, DbContext context)
    {
        TEntity[] stored = await LoadStoredAsync(import.Keys, context);
            
        return Sync(import, stored);
    }
    
    public IUpdatesIndex<TEntity> RemoveAsync(
        IEnumerable<TGroupKey> keys, IEnumerable<TEntity> stored)
    {
        // Compiled for filtering an in-memory sequence; this overload runs synchronously.
        Func<TEntity, bool> notContains = keys
            .BuildNotContainsPredicate(_adapter.GroupKeySelector)
            .Compile();
            
        IEnumerable<TEntity> toRemove = stored.Where(notContains);
            
        return BuildRemoveIndex(toRemove);
    }
    
    public async Task<IUpdatesIndex<TEntity>> RemoveAsync(IEnumerable<TGroupKey> keys, DbContext context)
    {
        // Kept as an expression so EF translates the filter into the query and only matching rows
        // are loaded.
        Expression<Func<TEntity, bool>> notContains = keys
            .BuildNotContainsPredicate(_adapter.GroupKeySelector);
        
        TEntity[] toRemove = await context.Set<TEntity>()
            .Where(notContains)
            .ToArrayAsync();
        
        return BuildRemoveIndex(toRemove);
    }

    private Task<TEntity[]> LoadStoredAsync(IEnumerable<TGroupKey> keys, DbContext context)
    {
        IQueryable<TEntity> filteredQuery = context.Set<TEntity>().AsNoTracking();
    
        // Only partial mode narrows the query to the given group keys; full mode loads every
        // stored row so groups absent from the import can be found and removed.
        if (Settings.ImportMode == ImportMode.Partial)
        {
            Expression<Func<TEntity, bool>> containsExpression = keys.BuildContainsPredicate(_adapter.GroupKeySelector);
        
            filteredQuery = filteredQuery.Where(containsExpression);    
        }
        
        return filteredQuery.ToArrayAsync();
    }

    private Dictionary<KeyContainer<TGroupKey>, IEnumerable<TEntity>> GroupEntities(
        IEnumerable<TEntity> source)
        => source
            .GroupBy(e => _groupKeySelector(e))
            .ToDictionary();
    
    private IUpdatesIndex<TEntity> Sync(
        IReadOnlyDictionary<KeyContainer<TGroupKey>, IEnumerable<TEntity>> importGroups, 
        IReadOnlyDictionary<KeyContainer<TGroupKey>, IEnumerable<TEntity>> storedGroups)
    {
        // Runs on every sync rather than once in the constructor, so a Settings object assigned
        // later is still passed to the inner synchronizer.
        _synchronizer.Settings.Apply(Settings);
        
        // Starts as a copy of all stored groups; the loop takes out each import group's key,
        // leaving only stored groups the import never mentioned.
        Dictionary<KeyContainer<TGroupKey>, IEnumerable<TEntity>> tracking
            = new(storedGroups, new KeyContainer<TGroupKey>.Comparator());

        IUpdatesIndex<TEntity> index = UpdatesIndex<TEntity>.Empty;

        foreach ((KeyContainer<TGroupKey> key, IEnumerable<TEntity> importValues) in importGroups)
        {
            // A group that is new in the import is synced against an empty stored list.
            IEnumerable<TEntity> storedValues = storedGroups.GetValueOrDefault(key) ?? [];
            
            IUpdatesIndex<TEntity> updates = _synchronizer.Sync(importValues, storedValues);
            
            index.Add(updates);

            tracking.Remove(key);
        }

        // Example: with import groups A and B and stored groups B and C, A syncs against nothing,
        // B against stored B, and tracking ends with C, whose entities go to Remove with the
        // AllowRemove setting; in partial mode C stays untouched.
        if (Settings.ImportMode == ImportMode.Full)
        {
            IEnumerable<TEntity> toRemove = tracking.SelectMany(p => p.Value);
            index.Remove(toRemove, Settings.AllowRemove);
        }

        return index;
    }

    /// <summary>
    /// Shared by both remove methods: the returned index holds the given entities as removals only.
    /// </summary>
    private static IUpdatesIndex<TEntity> BuildRemoveIndex(IEnumerable<TEntity> toRemove)
    {
        IUpdatesIndex<TEntity> index = UpdatesIndex<TEntity>.Empty;
        index.Remove(toRemove);
        return index;
    }
}
