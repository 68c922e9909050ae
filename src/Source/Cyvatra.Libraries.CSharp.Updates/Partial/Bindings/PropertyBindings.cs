/*
 * Collects key-to-property bindings in insertion order. The generic subclass lets callers name the
 * target property with a lambda such as x => x.Name. It extracts the property name and forwards it
 * to the non-generic Add methods, which wrap each binding in a PropertyBindingContainer.
 * PartialUpdater enumerates the finished collection to map external keys to property names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Cyvatra.Libraries.CSharp.Updates.Partial.Bindings;

public class PropertyBindings<T> : PropertyBindings
{
    public PropertyBindings() { }

    public void Add<TProperty>(string key, Expression<Func<T, TProperty>> selector)
    {
        DetectProperty(selector, property =>
        {
            Add(key, property);
        });
    }
    public void Add<TProperty>(string key, Expression<Func<T, TProperty>> selector, Func<string, object?> converter)
    {
        DetectProperty(selector, property =>
        {
            Add(key, property, converter);
        });
    }

    /// <summary>
    /// The typed converter is wrapped into an object-returning delegate, which boxes value-type
    /// results.
    /// </summary>
    public void Add<TProperty>(string key, Expression<Func<T, TProperty>> selector, Func<string, TProperty> converter)
    {
        DetectProperty(selector, property =>
        {
            Add(key, property, raw => converter(raw));
        });
    }

    /// <summary>
    /// If a selector is not a direct property access, such as a method call or a field, nothing is
    /// added and no error is raised.
    /// </summary>
    private void DetectProperty<TProperty>(Expression<Func<T, TProperty>> propertyLambda, Action<string> complete)
    {
        if (propertyLambda.Body is not MemberExpression member)
        {
            return;
        }

        if (member.Member is not PropertyInfo propertyInfo)
        {
            return;
        }

        var type = typeof(T);
        // Rejects properties reached through another object, for example x => x.Address.City,
        // whose reflected type is Address rather than T or a base of T.
        if (type != propertyInfo.ReflectedType && !type.IsSubclassOf(propertyInfo.ReflectedType!))
        {
            return;
        }

        complete(propertyInfo.Name);
    }
}

public class PropertyBindings : IEnumerable<PropertyBindingContainer>
{
    /// <summary>
    /// Duplicate keys are kept here; PartialUpdater.Filter later throws when it indexes keys that
    /// match case-insensitively.
    /// </summary>
    private readonly List<PropertyBindingContainer> bindings;

    public PropertyBindings()
    {
        bindings = new List<PropertyBindingContainer>();
    }

    public void Add(PropertyBindingContainer container)
    {
        bindings.Add(container);
    }

    public void Add(string key, string property)
    {
        Add(new PropertyBindingContainer(key, property));
    }
    public void Add(string key, string property, Func<string, object?> converter)
    {
        Add(new PropertyBindingContainer(key, property, converter));
    }

    IEnumerator IEnumerable.GetEnumerator() => bindings.GetEnumerator();
    IEnumerator<PropertyBindingContainer> IEnumerable<PropertyBindingContainer>.GetEnumerator() => bindings.GetEnumerator();
}
