/*
 * Pairs target entities and source items that share a key. The updates index builds the target map
 * first. Only source items whose key appears there are kept, in a sorted dictionary. As a result,
 * source keys are always a subset of target keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Cyvatra.Libraries.CSharp.Extensions;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Tools;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;

internal class LinksStorage<TTarget, TSource, TKey> : ILinksStorage<TTarget, TSource, TKey> where TTarget : class where TKey : notnull
{
    private readonly ILinksMap<TTarget, TKey> _targetMap;
    private readonly ILinksMap<TSource, TKey> _sourceMap;

    public LinksStorage(
          IUpdatesIndex<TTarget> index
        , Expression<Func<TTarget, TKey>> targetKeySelector
        , IEnumerable<TSource> source
        , Expression<Func<TSource, TKey>> sourceKeySelector
        , bool replace = false)
    {
        // The target map must exist before the source is filtered, because the filter looks keys
        // up in it.
        _targetMap = index.Link(targetKeySelector, replace);

        // Compiled once and reused for both the filter and the dictionary keys; replace is passed
        // to both Link and ToSortedDictionary.
        var sourceKeySelectorCompiled = sourceKeySelector.Compile();
        var sourceDictionary =
            source
                .Where(e => _targetMap.Contains(sourceKeySelectorCompiled(e)))
                .ToSortedDictionary(sourceKeySelectorCompiled, e => e, replace);

        _sourceMap = new LinksMap<TSource, TKey>(sourceDictionary);
    }

    ILinksMap<TTarget, TKey> ILinksStorage<TTarget, TSource, TKey>.Target => _targetMap;
    ILinksMap<TSource, TKey> ILinksStorage<TTarget, TSource, TKey>.Source => _sourceMap;
}
