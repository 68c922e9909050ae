/*
 * Maps one incoming update key to a target property name, with an optional converter from the raw
 * string value.
 */
using System;

namespace Cyvatra.Libraries.CSharp.Updates.Partial.Bindings;

public class PropertyBindingContainer
{
    /// <summary>
    /// Gives an empty key and property name and no converter.
    /// </summary>
    public PropertyBindingContainer() : this(string.Empty, string.Empty) { }
    public PropertyBindingContainer(string key, string property, Func<string, object?>? converter = null)
    {
        Key = key;
        PropertyName = property;
        Converter = converter;
    }

    public string Key { get; set; }
    public string PropertyName { get; set; }
    public Func<string, object?>? Converter { get; set; }
}
