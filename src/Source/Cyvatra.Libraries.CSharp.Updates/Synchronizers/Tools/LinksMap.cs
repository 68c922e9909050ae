/*
 * Provides a read-only key-to-entity lookup over a dictionary it is given, reachable only through
 * ILinksMap. It stores that dictionary reference directly, so later changes to that dictionary
 * show through.
 */
using System;
using System.Collections.Generic;

using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;

internal class LinksMap<TEntity, TKey> : ILinksMap<TEntity, TKey> where TEntity : notnull where TKey : notnull
{
    private readonly IReadOnlyDictionary<TKey, TEntity> _source;

    internal LinksMap(IReadOnlyDictionary<TKey, TEntity> source)
    {
        _source = source;
    }

    IEnumerable<TKey> ILinksMap<TEntity, TKey>.Keys => _source.Keys;
    IEnumerable<TEntity> ILinksMap<TEntity, TKey>.Values => _source.Values;

    bool ILinksMap<TEntity, TKey>.Contains(TKey key)
    {
        return _source.ContainsKey(key);
    }
    TEntity? ILinksMap<TEntity, TKey>.GetOrDefault(TKey key)
    {
        // A missing key yields default, which is null for reference types.
        return _source.GetValueOrDefault(key);
    }
    bool ILinksMap<TEntity, TKey>.TryGetValue(TKey key, out TEntity entity)
    {
        // On a miss, entity is default even though the signature marks it non-null.
        return _source.TryGetValue(key, out entity!);
    }
}
