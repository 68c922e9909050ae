/*
 * Tests UpdatesIndex.SaveAsync, which writes an index into a context. Added entities are inserted,
 * updated ones written and removed ones deleted, or only marked deleted under soft removal, with
 * timestamps set along the way. Every test loads from a fresh seeded database and checks the saved
 * rows as code:name:price:deleted.
 */
using Cyvatra.Libraries.CSharp.Updates.Adapters;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Tools;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections.Adapters;

namespace Cyvatra.Libraries.CSharp.Updates.Tests;

public class SaveTests
{
    /// <summary>
    /// One synchronizer keyed by Code and updated by Item.Copy, shared by the tests.
    /// </summary>
    private static readonly CollectionsSynchronizer<Item, string> Synchronizer
        = CollectionsSynchronizerBuilder.Custom<Item, string>(e => e.Code, Item.Copy);

    private static string[] Rows(Database db) => db.Rows().Select(e => $"{e.Code}:{e.Name}:{e.Price}:{e.Deleted}").ToArray();

    [Fact]
    public async Task SaveAsync_InsertsUpdatesAndDeletesRows()
    {
        using var db = new Database(Item.Of("a"), Item.Of("b"), Item.Of("d"));
        using var context = db.Context();
        // Trace: "a" changes both name and price, "b" is equal, "c" is new, and "d" is missing, so
        // d is removed.
        var index = await Synchronizer.SyncAsync([Item.Of("a", "changed", 7), Item.Of("b"), Item.Of("c")], context);

        await index.SaveAsync(context);

        // Without soft removal, "d" is deleted from the table.
        Assert.Equal(["a:changed:7:False", "b:n:1:False", "c:n:1:False"], Rows(db));
        var rows = db.Rows();
        // Rows are in Id order, so rows[2] is the inserted "c", which receives a CreatedAt.
        Assert.NotEqual(default, rows[2].CreatedAt);
        // Only the updated "a" gets a newer UpdatedAt than the untouched "b".
        Assert.True(rows[0].UpdatedAt > rows[1].UpdatedAt);
    }

    [Fact]
    public async Task SaveAsync_PropertyLevelUpdateWritesOnlyChangedColumns()
    {
        using var db = new Database(Item.Of("a"), Item.Of("b"));
        using var context = db.Context();
        var bindings = new UpdateBindings<Item> { { nameof(Item.Name), null } };
        // Only Name is bound, so an update writes just that column.
        var synchronizer = CollectionsSynchronizerBuilder.ForPartialImport(new BindingsCollectionSynchronizeAdapter<Item, string>(e => e.Code, bindings));
        var index = await synchronizer.SyncAsync([Item.Of("a", "changed"), Item.Of("b", "changed")], context);
        // Price is changed on an updated entity after syncing. Save still writes only the bound
        // Name, so the row keeps price 1.
        index.WasUpdated.First().Price = 99;

        await index.SaveAsync(context);

        Assert.Equal(["a:changed:1:False", "b:changed:1:False"], Rows(db));
    }

    [Fact]
    public async Task SoftRemoval_MarksRowsDeletedAndRestoresThoseThatComeBack()
    {
        using var db = new Database(Item.Of("a"), Item.Of("b"), Item.Of("c"));
        using var context = db.Context();

        // Only "c" is imported, so "a" and "b" are marked Deleted with a DeletedAt instead of
        // being dropped.
        await (await Synchronizer.SyncAsync([Item.Of("c")], context)).SaveAsync(context, useSoftRemoval: true);
        Assert.Equal(["a:n:1:True", "b:n:1:True", "c:n:1:False"], Rows(db));
        Assert.All(db.Rows().Take(2), e => Assert.NotNull(e.DeletedAt));

        // An import that arrives already flagged deleted, built without Of, so its name is "" and
        // its price is 0.
        var deleted = new Item { Code = "d", Deleted = true, DeletedAt = DateTimeOffset.UtcNow };
        // "a" and "b" come back, "b" with a new name, and the missing "c" is now removed.
        var index = await Synchronizer.SyncAsync([Item.Of("a"), Item.Of("b", "changed"), deleted], context);
        await index.SaveAsync(context, useSoftRemoval: true);

        // The returning rows are restored. "d" is inserted with Deleted false despite its flag,
        // while "c" is soft-removed.
        Assert.Equal(["a:n:1:False", "b:changed:1:False", "c:n:1:True", "d::0:False"], Rows(db));
        // The three live rows (a, b, d) all have DeletedAt cleared, including the flagged import.
        Assert.Equal([null, null, null], db.Rows().Where(e => !e.Deleted).Select(e => e.DeletedAt));
    }
}
