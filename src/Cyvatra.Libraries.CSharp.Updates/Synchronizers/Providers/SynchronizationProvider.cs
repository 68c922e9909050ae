/*
 * Runs an import inside the context's execution strategy. Each attempt opens a new service scope
 * and resolves a fresh TContext with automatic change detection off. It lets the caller's delegate
 * build an updates index against that context and saves the index through it. Any exception is
 * passed to the bug reporter under a fixed tag, and an empty index is returned instead of
 * rethrowing.
 */
namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Providers;

using System;
using Microsoft.EntityFrameworkCore;
using Abstractions.Providers;
using Collections;
using Groups;
using Abstractions.Tools;
using Tools;
using Cyvatra.Libraries.CSharp.Abstractions.Reports;
using Cyvatra.Libraries.CSharp.Abstractions.Db;
using Cyvatra.Libraries.CSharp.Extensions;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Settings;

internal sealed class SynchronizationProvider<TContext> : ISynchronizationProvider
    where TContext : DbContext
{
    private static readonly string tag = typeof(ISynchronizationProvider).GetTag();
    private readonly TContext _context;
    private readonly IServiceProvider _serviceProvider;
    private readonly IExecutionStrategy _executionStrategy;
    private readonly IBugReporter _reporter;
    
    public SynchronizationProvider(
        TContext context,
        IServiceProvider serviceProvider,
        IBugReporter reporter)
    {
        _context = context;
        _serviceProvider = serviceProvider;
        // Created from the injected context; depending on its configuration, the strategy may
        // rerun the delegate after transient failures.
        _executionStrategy = context.Database.CreateExecutionStrategy();
        _reporter = reporter;
    }

    async Task<IUpdatesIndex<T>> ISynchronizationProvider.ImportAsync<T>(
        SynchronizationProviderOptions options,
        Func<DbContext, Task<IUpdatesIndex<T>>> buildIndexAction)
    {
        try
        {
            return await _executionStrategy.ExecuteAsync(
                () => ImportAsync(options, buildIndexAction)
            );
        }
        catch (Exception exception)
        {
            await _reporter.ProcessExceptionAsync(tag, exception);
        }

        return UpdatesIndex<T>.Empty;
    }

    private async Task<IUpdatesIndex<T>> ImportAsync<T>(
        SynchronizationProviderOptions options, 
        Func<DbContext, Task<IUpdatesIndex<T>>> buildIndexAction)
        where T : class, IDataType<long>
    {
        using IServiceScope scope = _serviceProvider.CreateScope();
        // Resolved per attempt from a new scope, so a rerun starts with an empty change tracker
        // instead of one holding a failed attempt's changes.
        var context = scope.ServiceProvider.GetRequiredService<TContext>();
        context.ChangeTracker.AutoDetectChangesEnabled = false;
        IUpdatesIndex<T> index = await buildIndexAction(context);
        await SaveAsync(index, context, options);
        return index;
    }

    private static async Task SaveAsync<T>(
        IUpdatesIndex<T> index,
        TContext context,
        SynchronizationProviderOptions? options)
        where T : class, IDataType<long>
    {
        // Null options count as hard removal. Saving is skipped only when there are no updates and
        // soft removal is off; with soft removal the index is saved even when HasUpdates is false.
        if (!index.HasUpdates && options?.SoftRemoval != true)
        {
            return;
        }
        
        await index.SaveAsync(context, options?.SoftRemoval == true);
    }
}
