/*
 * Wraps an ISynchronizationProvider and adds overloads that first compute an updates index with a
 * collections or groups synchronizer, reading stored data through the injected read context. Each
 * then passes that index, with the options, to the wrapped provider's ImportAsync. The overload
 * taking a build action is forwarded unchanged.
 */
using Microsoft.EntityFrameworkCore;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Providers;

using Collections;
using Abstractions.Providers;
using Abstractions.Tools;
using Settings;

internal class ExtendedSynchronizationProvider<TReadContext> : IExtendedSynchronizationProvider
    where TReadContext : DbContext
{
    private readonly TReadContext _context;
    private readonly ISynchronizationProvider _provider;
    
    public ExtendedSynchronizationProvider(
        TReadContext context, ISynchronizationProvider provider)
    {
        _context = context;
        _provider = provider;
    }
    
    Task<IUpdatesIndex<T>> IExtendedSynchronizationProvider.ImportAsync<T>(
        SynchronizationProviderOptions options, 
        Func<DbContext, Task<IUpdatesIndex<T>>> buildIndexAction)
        => _provider.ImportAsync(options, buildIndexAction);
    
    async Task<IUpdatesIndex<T>> IExtendedSynchronizationProvider.ImportAsync<T, TKey>(
        SynchronizationProviderOptions options, 
        CollectionsSynchronizer<T, TKey> synchronizer,
        IEnumerable<T> import)
    {
        // The synchronizer reads through _context, so this read finishes before the wrapped
        // provider is called.
        IUpdatesIndex<T> index = await synchronizer.SyncAsync(import, _context);
        return await _provider.ImportAsync(options, index);
    }
    
    async Task<IUpdatesIndex<T>> IExtendedSynchronizationProvider.ImportAsync<T, TGroupKey, TKey>(
        SynchronizationProviderOptions options, 
        Groups.GroupsSynchronizer<T, TGroupKey, TKey> synchronizer, 
        IEnumerable<T> import)
    {
        // Same two steps as the collection overload; the group synchronizer's import mode decides
        // whether stored rows are filtered by group key.
        IUpdatesIndex<T> index = await synchronizer.SyncAsync(import, _context);
        return await _provider.ImportAsync(options, index);
    }
}
