/*
 * Tests the index types. In UpdatesIndex, the bool given with an add, update or remove tells
 * whether the change is accepted, and a refused entity lands in the not-updated bucket instead.
 * Indexes combine through + or Add(index), and Collect variants flatten the buckets. Link maps
 * kept entities by key. CyvatraUpdatesIndex is the other index type, with its own Join and Clear
 * methods.
 */
using Cyvatra.Libraries.CSharp.Updates.Indexing;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Tools;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;

namespace Cyvatra.Libraries.CSharp.Updates.Tests;

public class UpdatesIndexTests
{
    private static string[] Codes(IEnumerable<Item> items) => items.Select(e => e.Code).Order().ToArray();

    [Fact]
    public void IndexTools_RecordCombineAndCollect()
    {
        // Empty gives a new index on each access. After left and right are filled,
        // Empty.HasUpdates is still false.
        var left = UpdatesIndex<Item>.Empty;
        left.Add(Item.Of("a"), true);
        left.Add(Item.Of("refused-add"), false);
        left.Update(Item.Of("b"), true);
        var right = UpdatesIndex<Item>.Empty;
        // This Update overload takes the acceptance flag first.
        right.Update(false, Item.Of("refused-update"));
        right.Remove(new[] { Item.Of("c") }, true);
        right.Remove(new[] { Item.Of("refused-remove") }, false);
        Assert.False(right.HasAdded || right.HasUpdated);
        // HasUpdates is true for right, which holds only a removal and refused entries.
        Assert.True(right.HasUpdates && right.HasRemoved && right.HasNotUpdated);

        // + builds a new index, while Add(right) merges into left in place, so both must hold the
        // same entities.
        var sum = left + right;
        left.Add(right);

        foreach (var index in new[] { sum, left })
        {
            Assert.Equal(["a", "b", "c", "refused-add", "refused-remove", "refused-update"], Codes(index.Collect()));
            // Only accepted removals are dropped, so "refused-remove" is still collected.
            Assert.Equal(["a", "b", "refused-add", "refused-remove", "refused-update"], Codes(index.CollectExceptRemoved()));
            // Only accepted changes are collected: a (added), b (updated) and c (removed).
            Assert.Equal(["a", "b", "c"], Codes(index.CollectChanges()));
            Assert.True(index.WasUpdatedWithChanges.Single().IsFullUpdate);
        }
        Assert.False(UpdatesIndex<Item>.Empty.HasUpdates);
    }

    [Fact]
    public void Link_MapsKeptEntitiesByKeyAndTheSourceItemsThatMatch()
    {
        var index = UpdatesIndex<Item>.Empty;
        // With no acceptance flag, Add takes several entities.
        index.Add(Item.Of("a"), Item.Of("b", "first"));
        index.NotUpdate(new[] { Item.Of("b", "second") });
        index.Remove(new[] { Item.Of("c") });

        // Two kept entities share key "b", so without replace the mapping throws. With replace,
        // the later "second" wins.
        Assert.Throws<ArgumentException>(() => index.Link(e => e.Code));
        var map = index.Link(e => e.Code, replace: true);
        Assert.Equal(["a", "b"], map.Keys);
        Assert.Equal("second", map.GetOrDefault("b")!.Name);
        // Removed entities are left out of the map.
        Assert.False(map.Contains("c"));

        // Source keeps only the given keys that match a kept entity. "c" was removed and "z" is
        // unknown, so only "a" remains. Target maps every kept entity by key.
        var storage = index.Link(e => e.Code, new[] { "a", "c", "z" }, s => s, replace: true);
        Assert.Equal(["a"], storage.Source.Keys);
        Assert.True(storage.Target.TryGetValue("b", out var target) && target.Name == "second");
    }

    [Fact]
    public void LegacyIndex_RecordsJoinsAndClears()
    {
        var left = new CyvatraUpdatesIndex<string>();
        left.Add("a");
        left.NotUpdate("b");
        // An added entry counts toward HasUpdates, but after ClearAdded the not-updated "b" alone
        // does not.
        Assert.True(left.HasUpdates);
        left.ClearAdded();
        Assert.False(left.HasUpdates);

        var right = CyvatraUpdatesIndex<string>.Empty;
        right.Update(["c"]);
        right.Remove("d");
        // sum is built before ClearRemoved, so it keeps "d". Join merges right into left, whose
        // removal is then cleared.
        var sum = left + right;
        left.Join(right);
        left.ClearRemoved();

        foreach (var index in new[] { sum, left })
        {
            Assert.Equal(["b"], index.WasNotUpdated);
            Assert.Equal(["c"], index.WasUpdated);
        }
        Assert.Equal(["d"], sum.WasRemoved);
        Assert.Empty(left.WasRemoved);
    }
}
