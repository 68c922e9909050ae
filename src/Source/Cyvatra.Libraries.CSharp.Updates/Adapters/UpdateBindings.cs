/*
 * Ordered list of property-name and value pairs that Add fills and enumeration reads back.
 * Duplicates are kept and enumerated in insertion order; the public Add together with IEnumerable
 * allows collection-initializer syntax.
 */
using System.Collections;

namespace Cyvatra.Libraries.CSharp.Updates.Adapters;

public class UpdateBindings<T> : IEnumerable<KeyValuePair<string, object?>>
{
    private readonly List<KeyValuePair<string, object?>> bindings;

    public UpdateBindings()
    {
        bindings = new List<KeyValuePair<string, object?>>();
    }

    public void Add(string property, object? value)
    {
        bindings.Add(new KeyValuePair<string, object?>(property, value));
    }

    IEnumerator IEnumerable.GetEnumerator() => bindings.GetEnumerator();
    IEnumerator<KeyValuePair<string, object?>> IEnumerable<KeyValuePair<string, object?>>.GetEnumerator() => bindings.GetEnumerator();
}
