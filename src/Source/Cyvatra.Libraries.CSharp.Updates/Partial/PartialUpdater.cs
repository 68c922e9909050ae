/*
 * Turns property/string-value updates into typed values for TSource and applies or compares them
 * through UpdateAdapter. BuildBindings matches each update to a writable member by exact name and
 * parses the string into that member's type. It drops any update it cannot match or parse. Filter
 * can first map external keys to property names through PropertyBindings, case-insensitively.
 * UpdateFunc returns a reusable delegate; Apply and DetectChanges are one-shot wrappers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Cyvatra.Libraries.CSharp.Extensions;
using Cyvatra.Libraries.CSharp.Tools.Members;
using Cyvatra.Libraries.CSharp.Updates.Adapters;
using Cyvatra.Libraries.CSharp.Updates.Adapters.Results;
using Cyvatra.Libraries.CSharp.Updates.Partial.Abstractions;
using Cyvatra.Libraries.CSharp.Updates.Partial.Bindings;

using Newtonsoft.Json;

namespace Cyvatra.Libraries.CSharp.Updates.Partial;

public class PartialUpdater
{
    public static Func<TSource, UpdateResult<TSource>>? UpdateFunc<TSource>(IUpdateContainer update) where TSource : class => UpdateFunc<TSource>(new[] { update, });

    public static Func<TSource, UpdateResult<TSource>>? UpdateFunc<TSource>(IEnumerable<IUpdateContainer> updates) where TSource : class
    {
        // Parsing happens once, when the delegate is built, so every call of the delegate applies
        // the same typed values.
        var bindings = BuildBindings<TSource>(updates);

        return update =>
        {
            var changes = UpdateAdapter.Apply<TSource>(update, bindings);

            return new UpdateResult<TSource>(update, changes);
        };
    }

    public static Func<TSource, UpdateResult<TSource>>? UpdateFunc<TSource>(IEnumerable<IUpdateContainer> updates, PropertyBindings bindings) where TSource : class
    {
        // Updates whose key has no binding are dropped before any parsing.
        var filtered = Filter(updates, bindings);

        return UpdateFunc<TSource>(filtered);
    }

    public static bool DetectChanges<TSource>(TSource source, IEnumerable<IUpdateContainer> updates)
    {
        var bindings = BuildBindings<TSource>(updates);

        return UpdateAdapter.DetectChanges<TSource>(source, bindings);
    }

    public static bool DetectChanges<TSource>(TSource source, IEnumerable<IUpdateContainer> updates, PropertyBindings bindings)
    {
        var filtered = Filter(updates, bindings);

        return DetectChanges<TSource>(source, filtered);
    }

    public static UpdateResult<TSource> Apply<TSource>(TSource source, params IUpdateContainer[] updates) where TSource : class
    {
        var action = UpdateFunc<TSource>(updates);
        if (action is not null)
        {
            return action(source);
        }

        return new UpdateResult<TSource>(source, false);
    }

    public static class Converters
    {
        /// <summary>
        /// long.Parse throws on text such as "abc"; when this is called from ParseValue,
        /// BuildBindings catches the error and drops the update.
        /// </summary>
        public static DateTime DateTimeFromTimestamp(string value)
        {
            var milliseconds = long.Parse(value);

            return milliseconds.ParseTimestamp();
        }
        public static DateTime? NullableDateTimeFromTimestamp(string value)
        {
            // Both the literal "null" and any non-numeric text give a null result instead of
            // throwing.
            if ("null" == value)
            {
                return default;
            }

            if (long.TryParse(value, out var milliseconds))
            {
                return milliseconds.ParseTimestamp();
            }

            return default;
        }

        /// <summary>
        /// These rely on the implicit DateTime to DateTimeOffset conversion, and a null DateTime?
        /// stays null.
        /// </summary>
        public static DateTimeOffset DateTimeOffsetFromTimestamp(string value) => DateTimeFromTimestamp(value);
        public static DateTimeOffset? NullableDateTimeOffsetFromTimestamp(string value) => NullableDateTimeFromTimestamp(value);
    }

    /// <summary>
    /// Separates "parsed to null" from "could not parse", because Success(null) is valid, for
    /// example from a converter that returns null.
    /// </summary>
    private class ParsedValue
    {
        private ParsedValue(bool isParsed, object? value)
        {
            IsParsed = isParsed;
            Value = value;
        }

        public bool IsParsed { get; }
        public object? Value { get; }

        public static ParsedValue Success(object? value) => new(true, value);
        public static ParsedValue Fail() => new(false, default);
    }

    private static UpdateBindings<TSource> BuildBindings<TSource>(IEnumerable<IUpdateContainer> updates)
    {
        var bindings = new UpdateBindings<TSource>();

        var members = MembersCache.Members<TSource>();

        foreach (var container in updates)
        {
            // Names are compared case-sensitively, and read-only members are skipped.
            var member = members.SingleOrDefault(m => container.Property == m.Name && m.CanWrite);
            if (member is null)
            {
                continue;
            }

            // Any exception from a converter or from timestamp parsing is swallowed, so only that
            // update is skipped and the rest of the batch continues.
            try
            {
                var value = ParseValue(container, member.Type);
                if (value.IsParsed)
                {
                    bindings.Add(container.Property, value.Value);
                }
            }
            catch
            {
            }
        }

        return bindings;
    }

    private static IEnumerable<IUpdateContainer> Filter(IEnumerable<IUpdateContainer> updates, PropertyBindings bindings)
    {
        var items = new List<IUpdateContainer>();

        // Keys are lowered with the current culture; two bindings whose keys differ only in case
        // make ToDictionary throw.
        var index = bindings.ToDictionary(b => b.Key.ToLower(), b => b);

        foreach (var update in updates)
        {
            var key = update.Property.ToLower();
            if (index.TryGetValue(key, out var binding))
            {
                // The converter on the binding takes precedence over one already carried by the
                // update.
                var converter = binding.Converter ?? update.Converter;

                // For example, binding ("first_name", "FirstName") turns update ("First_Name",
                // "Ann") into ("FirstName", "Ann").
                items.Add(new PartialUpdateContainer(binding.PropertyName, update.Update, converter));
            }
        }

        return items;
    }

    private static ParsedValue ParseValue(IUpdateContainer container, Type propertyType)
    {
        // A converter bypasses every type check, and its result is used as is, whatever the
        // property type.
        if (container.Converter is not null)
        {
            var converted = container.Converter(container.Update);

            return ParsedValue.Success(converted);
        }

        // Each branch needs an exact type match, so int? or long? skip these branches and reach
        // the JSON fallback, where "5" deserializes to 5.
        if (typeof(bool) == propertyType && bool.TryParse(container.Update, out var b))
        {
            return ParsedValue.Success(b);
        }

        if (typeof(int) == propertyType && int.TryParse(container.Update, out var i))
        {
            return ParsedValue.Success(i);
        }

        if (typeof(long) == propertyType && long.TryParse(container.Update, out var l))
        {
            return ParsedValue.Success(l);
        }

        // Commas become dots, so "3,5" and "3.5" both give 3.5. Only a decimal point and a leading
        // sign are allowed here; if parsing fails, the later checks still run, ending at JSON
        // deserialization.
        if (typeof(float) == propertyType && float.TryParse(container.Update.Replace(",", "."), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var f))
        {
            return ParsedValue.Success(f);
        }

        if (typeof(double) == propertyType && double.TryParse(container.Update.Replace(",", "."), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var d))
        {
            return ParsedValue.Success(d);
        }

        if (typeof(string) == propertyType)
        {
            return ParsedValue.Success(container.Update);
        }

        // Enum.TryParse accepts names or numeric text, and IsDefined then rejects numbers with no
        // defined member, such as "42". That case fails without trying JSON.
        if (propertyType.IsEnum && Enum.TryParse(propertyType, container.Update, out var e))
        {
            if (Enum.IsDefined(propertyType, e))
            {
                return ParsedValue.Success(e);
            }

            return ParsedValue.Fail();
        }

        // Text that is not a date under the current culture is treated as a timestamp, and
        // non-numeric text then throws from long.Parse.
        if (typeof(DateTime) == propertyType || typeof(DateTime?) == propertyType)
        {
            if (DateTime.TryParse(container.Update, out var dt))
            {
                return ParsedValue.Success(dt);
            }

            return ParsedValue.Success(Converters.DateTimeFromTimestamp(container.Update));
        }

        if (typeof(DateTimeOffset) == propertyType || typeof(DateTimeOffset?) == propertyType)
        {
            if (DateTimeOffset.TryParse(container.Update, out var dt))
            {
                return ParsedValue.Success(dt);
            }

            return ParsedValue.Success(Converters.DateTimeOffsetFromTimestamp(container.Update));
        }

        // Covers every other type, such as nested objects, arrays or nullable numbers; a
        // deserialization error becomes Fail.
        try
        {
            return ParsedValue.Success(JsonConvert.DeserializeObject(container.Update, propertyType));
        }
        catch
        {
            return ParsedValue.Fail();
        }
    }
}
