/*
 * Declares an import entry point that runs synchronizations through a DbContext-based index
 * builder, a collection synchronizer or a group synchronizer, each with optional
 * SynchronizationProviderOptions. Three overloads are abstract, and the rest are default interface
 * methods that fill in null options or wrap a ready index. Implementers supply only the three
 * abstract overloads. Callers reach the defaults only through an interface-typed reference.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Tools;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Groups;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Settings;
using Cyvatra.Libraries.CSharp.Abstractions.Db;
using Microsoft.EntityFrameworkCore;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Providers;

public interface IExtendedSynchronizationProvider
{
    Task<IUpdatesIndex<T>> ImportAsync<T>(
        SynchronizationProviderOptions? options,
        Func<DbContext, Task<IUpdatesIndex<T>>> buildIndexAction) where T : class, IDataType<long>;

    Task<IUpdatesIndex<T>> ImportAsync<T, TKey>(
        SynchronizationProviderOptions? options,
        CollectionsSynchronizer<T, TKey> synchronizer,
        IEnumerable<T> import) where T : class, IDataType<long>;

    Task<IUpdatesIndex<T>> ImportAsync<T, TGroupKey, TKey>(
        SynchronizationProviderOptions? options,
        GroupsSynchronizer<T, TGroupKey, TKey> synchronizer,
        IEnumerable<T> import) where T : class, IDataType<long>;

    public Task<IUpdatesIndex<T>> ImportAsync<T>(
        SynchronizationProviderOptions? options,
        IUpdatesIndex<T> index) where T : class, IDataType<long>
    {
        // The lambda ignores the DbContext it receives and returns the already-built index as a
        // completed task, so a prebuilt index goes through the same builder-based import path.
        return ImportAsync<T>(options, _ => Task.FromResult(index));
    }

    public Task<IUpdatesIndex<T>> ImportAsync<T>(IUpdatesIndex<T> index) where T : class, IDataType<long>
    {
        return ImportAsync(null, index);
    }

    public Task<IUpdatesIndex<T>> ImportAsync<T, TKey>(
        CollectionsSynchronizer<T, TKey> synchronizer,
        IEnumerable<T> import) where T : class, IDataType<long>
    {
        // The null literal binds to the nullable options parameter, so this call routes to the
        // abstract overload that takes explicit options.
        return ImportAsync(null, synchronizer, import);
    }

    public Task<IUpdatesIndex<T>> ImportAsync<T, TGroupKey, TKey>(
        GroupsSynchronizer<T, TGroupKey, TKey> synchronizer,
        IEnumerable<T> import) where T : class, IDataType<long>
    {
        return ImportAsync(null, synchronizer, import);
    }

    public Task<IUpdatesIndex<T>> ImportAsync<T>(Func<DbContext, Task<IUpdatesIndex<T>>> buildIndexAction)
        where T : class, IDataType<long>
    {
        return ImportAsync(null, buildIndexAction);
    }
}
