/*
 * Registers the synchronization providers with dependency injection for a chosen DbContext type.
 * Both are transient, so every resolution creates a new provider instance.
 */
using System.Diagnostics.CodeAnalysis;

using Microsoft.EntityFrameworkCore;

using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Providers;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Providers;

namespace Microsoft.Extensions.DependencyInjection;

public static class IServiceCollection_Extensions
{
    public static void AddSynchronizationProvider<TContext>([NotNull] this IServiceCollection serviceCollection) where TContext : DbContext
    {
        serviceCollection.AddTransient<ISynchronizationProvider, SynchronizationProvider<TContext>>();
    }

    public static void AddExtendedSynchronizationProvider<TReadContext>([NotNull] this IServiceCollection serviceCollection) where TReadContext : DbContext
    {
        // The extended provider is registered against its own interface, so both registrations can
        // coexist in one collection.
        serviceCollection.AddTransient<IExtendedSynchronizationProvider, ExtendedSynchronizationProvider<TReadContext>>();
    }
}
