/*
 * Tests PartialUpdater, which applies updates made of a property name and a raw string to an
 * object. Each string is parsed to the property's type, or passed through an optional converter,
 * and the result tells whether any value changed. Target covers the parsed types, plus a read-only
 * property and a private-set property that must be skipped. PropertyBindings can map outside keys
 * to properties, with a converter of their own.
 */
using Cyvatra.Libraries.CSharp.Updates.Partial;
using Cyvatra.Libraries.CSharp.Updates.Partial.Abstractions;
using Cyvatra.Libraries.CSharp.Updates.Partial.Bindings;

namespace Cyvatra.Libraries.CSharp.Updates.Tests;

public class PartialUpdaterTests
{
    public enum Color { Red = 1, Green = 2 }

    public record Size(int Width, int Height);

    public class Target
    {
        public bool Flag { get; set; }
        public int Count { get; set; }
        public long Total { get; set; }
        public float Ratio { get; set; }
        public double Weight { get; set; }
        public string Text { get; set; } = "";
        public Color Color { get; set; } = Color.Red;
        public DateTime When { get; set; }
        public DateTimeOffset? Stamp { get; set; }
        public Size? Size { get; set; }
        public string ReadOnly => "fixed";
        public int Hidden { get; private set; }
    }

    /// <summary>
    /// Builds an update with no converter, so the value is parsed by the property type.
    /// </summary>
    private static PartialUpdateContainer Set(string property, string update) => new(property, update);

    [Fact]
    public void Apply_ParsesEachValueToItsPropertyType()
    {
        var target = new Target();
        IUpdateContainer[] updates =
        [
            Set("Flag", "true"), new PartialUpdateContainer("Count", "three", raw => raw.Length - 2),
            Set("Total", "5000000000"), Set("Ratio", "1,5"), Set("Weight", "2.25"), Set("Text", "hello"),
            Set("Color", "Green"), Set("When", "1700000000000"), Set("Stamp", "1700000000000"),
            Set("Size", "{\"Width\":1,\"Height\":2}"),
        ];

        var result = PartialUpdater.Apply(target, updates);

        Assert.True(result.Changed);
        Assert.Same(target, result.Entity);
        Assert.Equal((true, 3, 5000000000L, 1.5f, 2.25), (target.Flag, target.Count, target.Total, target.Ratio, target.Weight));
        Assert.Equal(("hello", Color.Green, new Size(1, 2)), (target.Text, target.Color, target.Size));
        var moment = DateTimeOffset.FromUnixTimeMilliseconds(1700000000000);
        Assert.Equal((moment.UtcDateTime, moment), (target.When, target.Stamp));

        // UpdateFunc builds a reusable delegate. Running it with values already in place reports
        // no change.
        Assert.False(PartialUpdater.UpdateFunc<Target>(updates)!(target).Changed);
        Assert.False(PartialUpdater.DetectChanges(target, updates));
        // DetectChanges only compares: it reports that 4 would differ from 3, yet Count stays 3.
        Assert.True(PartialUpdater.DetectChanges(target, [Set("Count", "4")]));
        Assert.Equal(3, target.Count);

        // Apply also takes its updates as separate arguments. Negative numbers with a comma parse
        // as well.
        PartialUpdater.Apply(target, Set("Ratio", "-0,5"), Set("Weight", "-3,5"));
        Assert.Equal((-0.5f, -3.5), (target.Ratio, target.Weight));
    }

    [Fact]
    public void Apply_SkipsUnknownReadOnlyAndUnparsableUpdates()
    {
        var target = new Target { Text = "kept" };

        // Each update is skipped for a different reason. "Missing" has no property, ReadOnly has
        // no setter, and Hidden's setter is private. "many" is no number. 7 is no defined Color,
        // though Red=1 and Green=2 are. "soon" is no timestamp. "kept" equals the current Text.
        var result = PartialUpdater.Apply(target,
            Set("Missing", "1"), Set("ReadOnly", "x"), Set("Hidden", "5"), Set("Count", "many"), Set("Color", "7"), Set("When", "soon"), Set("Text", "kept"));

        Assert.False(result.Changed);
        // No skipped update writes anything, so every value keeps its default or starting value.
        Assert.Equal((0, 0, Color.Red, default(DateTime), "kept"), (target.Count, target.Hidden, target.Color, target.When, target.Text));
    }

    [Fact]
    public void Converters_TurnUnixMillisecondsIntoDates()
    {
        var moment = DateTimeOffset.FromUnixTimeMilliseconds(1700000000000);

        Assert.Equal(moment.UtcDateTime, PartialUpdater.Converters.DateTimeFromTimestamp("1700000000000"));
        Assert.Equal(moment, PartialUpdater.Converters.NullableDateTimeOffsetFromTimestamp("1700000000000"));
        // For the nullable converters, the literal string "null" gives null.
        Assert.Null(PartialUpdater.Converters.NullableDateTimeFromTimestamp("null"));
        Assert.Null(PartialUpdater.Converters.NullableDateTimeOffsetFromTimestamp("null"));
    }

    [Fact]
    public void Bindings_MapOutsideKeysInAnyCaseAndUseTheirConverter()
    {
        var bindings = new PropertyBindings<Target>();
        // Binds the outside key "qty" to Count, with no converter.
        bindings.Add("qty", e => e.Count);
        // The converter turns the raw value into the stored one, so "x" becomes "<x>".
        bindings.Add("label", e => e.Text, raw => $"<{raw}>");
        var target = new Target();
        // "QTY" and "Label" differ in case from the bound keys and still match. "Total" and
        // "Count" are property names but not bound keys.
        IUpdateContainer[] updates = [Set("QTY", "4"), Set("Label", "x"), Set("Total", "9"), Set("Count", "8")];

        Assert.True(PartialUpdater.DetectChanges(target, updates, bindings));
        var result = PartialUpdater.UpdateFunc<Target>(updates, bindings)!(target);

        Assert.True(result.Changed);
        // Count is 4 from "QTY", not 8, and Total stays 0. With bindings given, unbound names are
        // not applied.
        Assert.Equal((4, "<x>", 0L), (target.Count, target.Text, target.Total));
        // The comparison uses the converted value, so "<x>" now equals Text and nothing is left to
        // change.
        Assert.False(PartialUpdater.DetectChanges(target, updates, bindings));
    }
}
