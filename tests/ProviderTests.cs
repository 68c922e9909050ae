/*
 * Tests the providers resolved from dependency injection. ISynchronizationProvider takes a sync
 * callback or a ready index and saves the result, reporting any failure through IBugReporter and
 * returning an empty index. IExtendedSynchronizationProvider reads, syncs and saves with a given
 * synchronizer in one call. Rows shows each row as code:name:Deleted in Id order.
 */
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Providers;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Tools;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Groups;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Settings;
using Microsoft.Extensions.DependencyInjection;

namespace Cyvatra.Libraries.CSharp.Updates.Tests;

public class ProviderTests
{
    private static string[] Rows(Database db) => db.Rows().Select(e => $"{e.Code}:{e.Name}:{e.Deleted}").ToArray();

    [Fact]
    public async Task SynchronizationProvider_BuildsTheIndexInItsOwnScopeAndSavesIt()
    {
        using var db = new Database(Item.Of("a"), Item.Of("b"));
        var reporter = new Reporter();
        using var services = db.Services(reporter);
        var provider = services.GetRequiredService<ISynchronizationProvider>();
        var synchronizer = CollectionsSynchronizerBuilder.Custom<Item, string>(e => e.Code, Item.Copy);

        // The callback receives a context from the provider. With soft removal, "b", which the
        // import lacks, stays as a row marked Deleted.
        var index = await provider.ImportAsync(SynchronizationProviderOptions.UseSoftRemoval,
            context => synchronizer.SyncAsync([Item.Of("a", "changed"), Item.Of("c")], context));

        // The three entities are a (updated), b (removed) and c (added).
        Assert.Equal(3, index.Collect().Count());
        Assert.Equal(["a:changed:False", "b:n:True", "c:n:False"], Rows(db));

        // This overload takes a finished index, built here from untracked rows. Hard removal
        // deletes a, b and c outright, and x is inserted.
        await provider.ImportAsync(SynchronizationProviderOptions.UseHardRemoval, synchronizer.Sync([Item.Of("x")], db.Rows()));
        Assert.Equal(["x:n:False"], Rows(db));
        Assert.Empty(reporter.Reports);
    }

    [Fact]
    public async Task SynchronizationProvider_ReportsAFailureAndReturnsAnEmptyIndex()
    {
        using var db = new Database(Item.Of("a"));
        var reporter = new Reporter();
        using var services = db.Services(reporter);
        var provider = services.GetRequiredService<ISynchronizationProvider>();

        // The callback throws. The provider catches the exception instead of passing it to the
        // caller.
        var index = await provider.ImportAsync<Item>(_ => throw new InvalidOperationException("broken import"));

        Assert.Empty(index.Collect());
        var report = Assert.Single(reporter.Reports);
        Assert.Equal("broken import", report.Exception.Message);
        // The report's tag contains the provider interface's name.
        Assert.Contains(nameof(ISynchronizationProvider), report.Tag);
        // Nothing was saved, so the seeded row is unchanged.
        Assert.Equal(["a:n:False"], Rows(db));
    }

    [Fact]
    public async Task ExtendedProvider_ReadsSyncsAndSavesCollectionsAndGroups()
    {
        using var db = new Database(Item.Of("a"), Item.Of("b", group: "g2"));
        var reporter = new Reporter();
        using var services = db.Services(reporter);
        using var scope = services.CreateScope();
        // This provider is resolved inside a scope.
        var provider = scope.ServiceProvider.GetRequiredService<IExtendedSynchronizationProvider>();

        // Removal is switched off, so "b" survives the first import.
        var collections = CollectionsSynchronizerBuilder.Custom<Item, string>(e => e.Code, Item.Copy, s => s.AllowRemove = false);
        // With no options passed, the provider reads rows, syncs, and saves the added "c" and the
        // changed "a".
        var first = await provider.ImportAsync(collections, [Item.Of("a", "changed"), Item.Of("c")]);
        Assert.Equal(["a:changed:False", "b:n:False", "c:n:False"], Rows(db));
        Assert.Single(first.WasAdded);

        var groups = GroupsSynchronizerBuilder.Custom<Item, string, string>(e => e.Group, e => e.Code, Item.Copy);
        // Full group mode: "a" is updated in g1. "c" is missing from imported g1, and g2 is
        // missing entirely, so "c" and "b" are soft-removed, which makes two removals.
        var second = await provider.ImportAsync(SynchronizationProviderOptions.UseSoftRemoval, groups, [Item.Of("a", "again")]);
        Assert.Equal(["a:again:False", "b:n:True", "c:n:True"], Rows(db));
        Assert.Equal(2, second.WasRemoved.Count);
        Assert.Empty(reporter.Reports);
    }
}
