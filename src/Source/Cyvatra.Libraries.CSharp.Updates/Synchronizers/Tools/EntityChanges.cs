/*
 * Records, for one entity, either that it changed as a whole or which properties changed, as
 * selector expressions. The static EntityChanges factory creates full records or initially empty
 * ones. Internal Add appends selectors and returns the same instance for chaining. The record
 * converts to bool as "has any changes".
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using Microsoft.IdentityModel.Tokens;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;

public class EntityChanges<T> where T : class
{
    private readonly List<Expression<Func<T, object?>>> _propertySelectors;

    internal EntityChanges(T entity, bool isFullUpdate)
    {
        Entity = entity;
        IsFullUpdate = isFullUpdate;
        _propertySelectors = new List<Expression<Func<T, object?>>>();
    }

    public T Entity { get; }
    public bool IsFullUpdate { get; }
    public IEnumerable<Expression<Func<T, object?>>> Properties => _propertySelectors;
    public bool Any => !IsEmpty;
    /// <summary>
    /// A full update counts as non-empty even with no selectors.
    /// </summary>
    public bool IsEmpty
    { get
        {
            return !IsFullUpdate
                && _propertySelectors.IsNullOrEmpty();
        }
    }

    internal EntityChanges<T> Add(Expression<Func<T, object?>> propertySelector)
    {
        _propertySelectors.Add(propertySelector);

        return this;
    }

    public static implicit operator bool(EntityChanges<T> source) => source.Any;
}

public static class EntityChanges
{
    public static EntityChanges<T> Full<T>(T entity) where T : class => new(entity, true);
    /// <summary>
    /// Empty and For build identical objects: not full and with no selectors.
    /// </summary>
    public static EntityChanges<T> Empty<T>(T entity) where T : class => For(entity);
    public static EntityChanges<T> For<T>(T entity) where T : class => new(entity, false);
}
