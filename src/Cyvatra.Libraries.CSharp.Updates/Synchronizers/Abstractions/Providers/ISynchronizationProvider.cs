/*
 * Declares a narrower import contract than the extended provider, with one abstract overload that
 * takes optional settings and a builder producing an index from a DbContext. Default interface
 * methods adapt a prebuilt index or leave out the options.
 */
using System;
using System.Threading.Tasks;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Tools;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Settings;
using Cyvatra.Libraries.CSharp.Abstractions.Db;
using Microsoft.EntityFrameworkCore;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Providers;

public interface ISynchronizationProvider
{
    Task<IUpdatesIndex<T>> ImportAsync<T>(
        SynchronizationProviderOptions? options,
        Func<DbContext, Task<IUpdatesIndex<T>>> buildIndexAction) where T : class, IDataType<long>;

    public Task<IUpdatesIndex<T>> ImportAsync<T>(
        SynchronizationProviderOptions? options,
        IUpdatesIndex<T> index) where T : class, IDataType<long>
    {
        // Wraps the existing index in a builder that ignores its DbContext argument, reusing the
        // single abstract overload.
        return ImportAsync<T>(options, _ => Task.FromResult(index));
    }

    public Task<IUpdatesIndex<T>> ImportAsync<T>(IUpdatesIndex<T> index) where T : class, IDataType<long>
    {
        return ImportAsync(null, index);
    }

    public Task<IUpdatesIndex<T>> ImportAsync<T>(Func<DbContext, Task<IUpdatesIndex<T>>> buildIndexAction)
        where T : class, IDataType<long>
    {
        return ImportAsync(null, buildIndexAction);
    }
}
