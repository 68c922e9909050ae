/*
 * Tests the collection synchronizer, which matches imported entities to stored ones by key and
 * sorts them into added, updated, not-updated and removed buckets of an index. Presets and
 * settings flags decide which of those changes are allowed. Adapters decide what a matched entity
 * takes from its import. The in-memory tests share the Stored and Import fixtures, and the
 * SyncAsync tests load from a SQLite context. Every assertion compares sorted "code:name" strings,
 * so the order of the buckets does not matter.
 */
using System.Linq.Expressions;
using Cyvatra.Libraries.CSharp.Updates.Adapters;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Tools;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections.Adapters;

namespace Cyvatra.Libraries.CSharp.Updates.Tests;

public class CollectionsSynchronizerTests
{
    /// <summary>
    /// Keys by Code and delegates to Item.Copy, so a matched entity counts as updated only when its
    /// Name or Price differs.
    /// </summary>
    private class CopyAdapter : ICollectionSynchronizeAdapter<Item, string>
    {
        public Expression<Func<Item, string>> KeySelector => e => e.Code;
        public bool UpdateEntity(Item entity, Item update) => Item.Copy(entity, update);
    }

    /// <summary>
    /// Key "a" is stored twice. The first test expects the first "a" to be matched and the later
    /// "repeat" duplicate to be removed.
    /// </summary>
    private static Item[] Stored() => [Item.Of("a"), Item.Of("b"), Item.Of("d"), Item.Of("a", "repeat")];

    private static Item[] Import() => [Item.Of("a", "changed"), Item.Of("b"), Item.Of("c")];

    /// <summary>
    /// Sorting makes each assertion independent of the order in which the synchronizer fills a
    /// bucket.
    /// </summary>
    private static string[] Codes(IEnumerable<Item> items) => items.Select(e => $"{e.Code}:{e.Name}").Order().ToArray();

    [Fact]
    public void Sync_SortsImportIntoAddedUpdatedNotUpdatedAndRemoved()
    {
        // Takes a key selector and an update function whose bool result tells whether the entity
        // changed.
        var synchronizer = CollectionsSynchronizerBuilder.Custom<Item, string>(e => e.Code, Item.Copy);

        // The import comes first and the stored entities second.
        var index = synchronizer.Sync(Import(), Stored());

        // Trace: "c" has no stored match, so it is added. Stored "a" takes the name "changed", so
        // it is updated. "b" is equal, so Copy returns false. The "d" and "a:repeat" entities are
        // absent from the import, so they are removed.
        Assert.Equal(["c:n"], Codes(index.WasAdded));
        Assert.Equal(["a:changed"], Codes(index.WasUpdated));
        Assert.Equal(["b:n"], Codes(index.WasNotUpdated));
        Assert.Equal(["a:repeat", "d:n"], Codes(index.WasRemoved));
    }

    [Fact]
    public void Sync_ForbiddenChangesGoToNotUpdated()
    {
        // The third argument edits the settings, switching off one kind of change per
        // synchronizer.
        var noAdd = CollectionsSynchronizerBuilder.Custom<Item, string>(e => e.Code, Item.Copy, s => s.AllowAdd = false);
        var noUpdate = CollectionsSynchronizerBuilder.Custom<Item, string>(e => e.Code, Item.Copy, s => s.AllowUpdate = false);
        var noRemove = CollectionsSynchronizerBuilder.Custom<Item, string>(e => e.Code, Item.Copy, s => s.AllowRemove = false);

        // Refused changes are not dropped: the new "c" joins the unchanged "b" in the not-updated
        // bucket.
        Assert.Equal(["b:n", "c:n"], Codes(noAdd.Sync(Import(), Stored()).WasNotUpdated));
        Assert.Equal(["a:changed", "b:n"], Codes(noUpdate.Sync(Import(), Stored()).WasNotUpdated));
        var kept = noRemove.Sync(Import(), Stored());
        Assert.Empty(kept.WasRemoved);
        // With removal forbidden, both removal candidates are kept as not updated, and the bucket
        // grows to three.
        Assert.Equal(["a:repeat", "b:n", "d:n"], Codes(kept.WasNotUpdated));
    }

    [Fact]
    public void PartialImportAndSyncPresets_KeepOrRemoveMissingItems()
    {
        // ForPartialImport adds and updates like the default synchronizer.
        var partial = CollectionsSynchronizerBuilder.ForPartialImport(new CopyAdapter()).Sync(Import(), Stored());
        Assert.Equal(["c:n"], Codes(partial.WasAdded));
        Assert.Equal(["a:changed"], Codes(partial.WasUpdated));
        // A stored entity that the import lacks is neither removed nor kept: "d" appears in no
        // bucket at all.
        Assert.DoesNotContain(partial.Collect(), e => e.Code == "d");

        var sync = CollectionsSynchronizerBuilder.ForSync(new CopyAdapter()).Sync(Import(), Stored());
        // ForSync neither adds nor updates, even though the adapter could copy "a:changed".
        Assert.False(sync.HasAdded || sync.HasUpdated);
        Assert.Equal(["a:repeat", "d:n"], Codes(sync.WasRemoved));
    }

    [Fact]
    public async Task SyncAsync_LoadsAllRowsInFullModeAndOnlyImportedKeysInPartialMode()
    {
        using var db = new Database(Item.Of("a"), Item.Of("b"), Item.Of("d"));
        using var context = db.Context();

        // In full mode every row of the context is loaded, so row "d", which the import lacks, is
        // removed.
        var full = await CollectionsSynchronizerBuilder.Custom<Item, string>(e => e.Code, Item.Copy).SyncAsync(Import(), context);
        Assert.Equal(["c:n"], Codes(full.WasAdded));
        Assert.Equal(["a:changed"], Codes(full.WasUpdated));
        Assert.Equal(["d:n"], Codes(full.WasRemoved));

        // In partial mode the loaded rows come from the query passed in, limited to the imported
        // keys.
        var partial = await CollectionsSynchronizerBuilder.ForPartialImport(new CopyAdapter())
            .SyncAsync(Import(), context.Items.Where(e => e.Code != "b"));
        // "b" is hidden by the query, so it is found nowhere and is added again. Nothing unchanged
        // remains, so the not-updated bucket is empty.
        Assert.Equal(["b:n", "c:n"], Codes(partial.WasAdded));
        Assert.Equal(["a:changed"], Codes(partial.WasUpdated));
        Assert.Empty(partial.WasRemoved);
        Assert.Empty(partial.WasNotUpdated);
    }

    [Fact]
    public async Task KeySync_RemovesStoredEntitiesWhoseKeyIsMissing()
    {
        using var db = new Database(Item.Of("a"), Item.Of("b"), Item.Of("d"));
        // This synchronizer takes plain keys as its import, not entities, and only checks which
        // stored keys remain.
        var synchronizer = CollectionsSynchronizerBuilder.ForSync<Item, string>(e => e.Code);

        var memory = synchronizer.Sync(["a", "b"], [Item.Of("a"), Item.Of("b"), Item.Of("d")]);
        using var context = db.Context();
        // The same keys are synchronized against the database, which gives the second index to
        // compare.
        var stored = await synchronizer.SyncAsync(new[] { "a", "b" }, context);

        // Both the in-memory and the database variant must give the same buckets.
        foreach (var index in new[] { memory, stored })
        {
            Assert.Equal(["d:n"], Codes(index.WasRemoved));
            Assert.Equal(["a:n", "b:n"], Codes(index.WasNotUpdated));
        }
    }

    [Fact]
    public void Adapters_DecideWhatAMatchedEntityUpdates()
    {
        var full = CollectionsSynchronizerBuilder.Custom(new CopyAdapter()).Sync(Import(), Stored());
        // CopyAdapter replaces the whole entity, so the one update records IsFullUpdate.
        Assert.True(full.WasUpdatedWithChanges.Single().IsFullUpdate);

        // The link adapter never updates a match: stored "a" keeps its name "n" and goes to not
        // updated.
        var link = CollectionsSynchronizerBuilder.Custom(new LinkCollectionSynchronizeAdapter<Item, string>(e => e.Code))
            .Sync(Import(), Stored());
        Assert.Empty(link.WasUpdated);
        Assert.Equal(["a:n", "b:n"], Codes(link.WasNotUpdated));

        // Binds only the Name property, so matching copies Name and ignores Price.
        var bindings = new UpdateBindings<Item> { { nameof(Item.Name), null } };
        // Both imports carry Price 5, but "b" differs only in that price.
        var import = new[] { Item.Of("a", "changed", price: 5), Item.Of("b", price: 5) };
        var bound = CollectionsSynchronizerBuilder.Custom(new BindingsCollectionSynchronizeAdapter<Item, string>(e => e.Code, bindings))
            .Sync(import, Stored());
        var changes = bound.WasUpdatedWithChanges.Single();
        // The change lists its bound properties instead of being a full update. The single
        // property expression boxes Name to object.
        Assert.False(changes.IsFullUpdate);
        Assert.Equal("e => Convert(e.Name, Object)", Assert.Single(changes.Properties).ToString());
        // Name was copied, while Price stays at its stored 1. Since "b" differed only in Price, it
        // is not updated.
        Assert.Equal(("changed", 1), (changes.Entity.Name, changes.Entity.Price));
        Assert.Equal(["b:n"], Codes(bound.WasNotUpdated));
    }
}
