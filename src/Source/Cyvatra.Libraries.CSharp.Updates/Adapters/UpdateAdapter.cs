/*
 * Writes name-keyed values onto an object's properties by reflection. Both Apply overloads and
 * DetectChanges go through Changes, which yields each binding whose value differs from the current
 * property value under static object.Equals, so nulls compare safely and boxed values compare by
 * value. The three-argument Apply reads each bound property's value from the update object and
 * ignores the values stored in the bindings, then records the name of each property it changed.
 */
using System.Reflection;

using Cyvatra.Libraries.CSharp.Updates.Extensions.Synchronizers.Tools;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;

namespace Cyvatra.Libraries.CSharp.Updates.Adapters;

public static class UpdateAdapter
{
    public static bool Apply<T>(T source, UpdateBindings<T> bindings)
    {
        var changed = false;
        foreach (var (property, value) in Changes(source, bindings))
        {
            property.SetValue(source, value);
            changed = true;
        }

        return changed;
    }

    public static bool DetectChanges<T>(T source, UpdateBindings<T> bindings) => Changes(source, bindings).Any();

    public static EntityChanges<T> Apply<T>(T entity, T update, UpdateBindings<T> bindings) where T : class
    {
        var values = new UpdateBindings<T>();
        foreach (var binding in bindings)
        {
            // Binding keys must name public properties of T; GetProperty otherwise returns null,
            // and the null-forgiving dereference throws.
            values.Add(binding.Key, typeof(T).GetProperty(binding.Key)!.GetValue(update));
        }

        var changes = EntityChanges.For(entity);
        foreach (var (property, value) in Changes(entity, values))
        {
            property.SetValue(entity, value);
            changes.Add(property.Name);
        }

        return changes;
    }

    /// <summary>
    /// The iterator is lazy and reads each property just before comparing it, so a duplicate key is
    /// compared against the value the caller's loop has already set.
    /// </summary>
    private static IEnumerable<(PropertyInfo Property, object? Value)> Changes<T>(T source, UpdateBindings<T> bindings)
    {
        foreach (var binding in bindings)
        {
            var property = typeof(T).GetProperty(binding.Key)!;
            if (!Equals(property.GetValue(source), binding.Value))
            {
                yield return (property, binding.Value);
            }
        }
    }
}
