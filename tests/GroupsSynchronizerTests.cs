/*
 * Tests the groups synchronizer, which splits entities by a group key (Group) and then matches
 * them by key (Code) within each group. The same code "a" in g1 and g3 is therefore two unrelated
 * entities. In the fixtures, g1 is imported with "a" changed and a new "c", g3 arrives unchanged,
 * and g2 is missing from the import. The tests compare the full and partial import modes, the
 * adapters and presets, and the in-memory and SQLite variants. Assertions use sorted
 * "group.code:name" strings.
 */
using Cyvatra.Libraries.CSharp.Updates.Adapters;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Groups;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Groups.Adapters;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Settings;

namespace Cyvatra.Libraries.CSharp.Updates.Tests;

public class GroupsSynchronizerTests
{
    private static Item[] Stored() =>
        [Item.Of("a", group: "g1"), Item.Of("b", group: "g1"), Item.Of("x", group: "g2"), Item.Of("a", group: "g3")];

    private static Item[] Import() =>
        [Item.Of("a", "changed", group: "g1"), Item.Of("c", group: "g1"), Item.Of("a", group: "g3")];

    private static string[] Codes(IEnumerable<Item> items) => items.Select(e => $"{e.Group}.{e.Code}:{e.Name}").Order().ToArray();

    [Fact]
    public void Sync_SyncsEachGroupByKeyAndRemovesGroupsTheImportLacks()
    {
        // Takes the group selector, then the key selector, then the update function.
        var synchronizer = GroupsSynchronizerBuilder.Custom<Item, string, string>(e => e.Group, e => e.Code, Item.Copy);

        var index = synchronizer.Sync(Import(), Stored());
        // Import can also be given as a dictionary from group key to that group's entities. The
        // expected result is the same.
        var byDictionary = synchronizer.Sync(
            Import().GroupBy(e => e.Group).ToDictionary(g => g.Key, g => g.AsEnumerable()), Stored());

        foreach (var result in new[] { index, byDictionary })
        {
            // Trace: g1 gains "c" and updates "a". g1 loses "b", which its imported group lacks.
            // g2 is missing from the import entirely, so in full mode its "x" is removed. g3's "a"
            // is equal and stays.
            Assert.Equal(["g1.c:n"], Codes(result.WasAdded));
            Assert.Equal(["g1.a:changed"], Codes(result.WasUpdated));
            Assert.Equal(["g3.a:n"], Codes(result.WasNotUpdated));
            Assert.Equal(["g1.b:n", "g2.x:n"], Codes(result.WasRemoved));
        }

        // Settings stay mutable after building, so later calls on this synchronizer run in partial
        // mode.
        synchronizer.Settings.ImportMode = ImportMode.Partial;
        // In partial mode, a group listed with an empty sequence still loses all its stored
        // entities. Groups g1 and g3 are not listed, so they are left alone.
        var emptied = synchronizer.Sync(new Dictionary<string, IEnumerable<Item>> { ["g2"] = [] }, Stored());
        Assert.Equal(["g2.x:n"], Codes(emptied.WasRemoved));
    }

    [Fact]
    public void Adapters_ApplyInsideGroupModeAndAllowFlags()
    {
        var link = GroupsSynchronizerBuilder.ForPartialImport(new LinkGroupsSynchronizeAdapter<Item, string, string>(e => e.Group, e => e.Code))
            .Sync(Import(), Stored());
        // The link adapter still adds new keys but never updates a match, so both stored "a"
        // entities stay as "n".
        Assert.Equal(["g1.c:n"], Codes(link.WasAdded));
        Assert.Empty(link.WasUpdated);
        // This ForPartialImport removes nothing, whereas the Custom synchronizer set to partial
        // mode below removes g1.b inside an imported group.
        Assert.Empty(link.WasRemoved);
        Assert.Equal(["g1.a:n", "g3.a:n"], Codes(link.WasNotUpdated));
        // The settings callback follows the adapter. With adds refused, g1.c joins the not-updated
        // bucket.
        var noAdd = GroupsSynchronizerBuilder.ForPartialImport(new LinkGroupsSynchronizeAdapter<Item, string, string>(e => e.Group, e => e.Code),
            s => s.AllowAdd = false).Sync(Import(), Stored());
        Assert.Equal(["g1.a:n", "g1.c:n", "g3.a:n"], Codes(noAdd.WasNotUpdated));

        var bindings = new UpdateBindings<Item> { { nameof(Item.Name), null } };
        var bound = GroupsSynchronizerBuilder.Custom(new BindingsGroupsSynchronizeAdapter<Item, string, string>(e => e.Group, e => e.Code, bindings),
            s => s.ImportMode = ImportMode.Partial).Sync(Import(), Stored());
        // Only the bound Name is copied, so g1.a is updated. g2 was not imported, so in partial
        // mode it survives.
        Assert.Equal(["g1.a:changed"], Codes(bound.WasUpdated));
        Assert.Equal(["g1.b:n"], Codes(bound.WasRemoved));

        // ForSync for groups only removes: g1.c is not added, although it is new.
        var sync = GroupsSynchronizerBuilder.ForSync<Item, string, string>(e => e.Group, e => e.Code).Sync(Import(), Stored());
        Assert.False(sync.HasAdded || sync.HasUpdated);
        Assert.Equal(["g1.b:n", "g2.x:n"], Codes(sync.WasRemoved));
    }

    [Fact]
    public async Task SyncAsync_PartialImportModeLoadsOnlyTheImportedGroups()
    {
        using var db = new Database(Stored());
        using var context = db.Context();
        var synchronizer = GroupsSynchronizerBuilder.Custom<Item, string, string>(e => e.Group, e => e.Code, Item.Copy);

        // In full mode every stored group is loaded, so g2.x is removed just as in memory.
        var full = await synchronizer.SyncAsync(Import(), context);
        Assert.Equal(["g1.b:n", "g2.x:n"], Codes(full.WasRemoved));

        synchronizer.Settings.ImportMode = ImportMode.Partial;
        // In partial mode only g1 and g3 are loaded from the database, so g2.x is never seen and
        // not removed. g1.b still is, because g1 was imported.
        var partial = await synchronizer.SyncAsync(Import(), context);
        var byDictionary = await synchronizer.SyncAsync(
            Import().GroupBy(e => e.Group).ToDictionary(g => g.Key, g => g.AsEnumerable()), context);
        foreach (var result in new[] { partial, byDictionary })
        {
            Assert.Equal(["g1.c:n"], Codes(result.WasAdded));
            Assert.Equal(["g1.a:changed"], Codes(result.WasUpdated));
            Assert.Equal(["g1.b:n"], Codes(result.WasRemoved));
        }
    }

    [Fact]
    public async Task RemoveAsync_RemovesEntitiesOfOtherGroups()
    {
        using var db = new Database(Stored());
        using var context = db.Context();
        var synchronizer = GroupsSynchronizerBuilder.ForSync<Item, string, string>(e => e.Group, e => e.Code);

        // Both overloads take the group keys to keep. Among the stored groups, only g2 is not
        // listed.
        var memory = synchronizer.RemoveAsync(["g1", "g3"], Stored());
        var stored = await synchronizer.RemoveAsync(["g1", "g3"], context);

        Assert.Equal(["g2.x:n"], Codes(memory.WasRemoved));
        Assert.Equal(["g2.x:n"], Codes(stored.WasRemoved));
    }
}
