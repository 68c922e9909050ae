/*
 * Carries one partial update, made of a target property name and its new value as a raw string. It
 * is serialized with JSON names property and update. Converter is internal and has no JsonProperty
 * attribute, so Newtonsoft.Json does not serialize it.
 */
using System;

using Cyvatra.Libraries.CSharp.Updates.Partial.Abstractions;

using Newtonsoft.Json;

namespace Cyvatra.Libraries.CSharp.Updates.Partial;

public class PartialUpdateContainer : IUpdateContainer
{
    public PartialUpdateContainer() : this(string.Empty, string.Empty) { }
    public PartialUpdateContainer(string property, string update)
    {
        Property = property;
        Update = update;
    }
    /// <summary>
    /// Copies the value and converter of another container and points them at a new property name.
    /// </summary>
    public PartialUpdateContainer(string property, IUpdateContainer source) : this(property, source.Update, source.Converter) { }
    public PartialUpdateContainer(string property, string update, Func<string, object?>? converter)
    {
        Property = property;
        Update = update;
        Converter = converter;
    }

    [JsonProperty("property")]
    public string Property { get; set; }

    [JsonProperty("update")]
    public string Update { get; set; }

    internal Func<string, object?>? Converter { get; set; }
    string IUpdateContainer.Property => Property;
    string IUpdateContainer.Update => Update;
    Func<string, object?>? IUpdateContainer.Converter => Converter;
}
