/*
 * Collection adapter that pairs a key selector with one fixed set of update bindings; the binding
 * wrapper asks it for bindings for each entity pair and applies them.
 */
using System;
using Cyvatra.Libraries.CSharp.Updates.Adapters;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;
using System.Linq.Expressions;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections.Adapters;

public class BindingsCollectionSynchronizeAdapter<TEntity, TKey> :
    ICollectionBindingSynchronizeAdapter<TEntity, TKey>
    where TEntity : class
{
    private readonly Expression<Func<TEntity, TKey>> _keySelector;
    private readonly UpdateBindings<TEntity> _bindings;

    public BindingsCollectionSynchronizeAdapter(
        Expression<Func<TEntity, TKey>> keySelector,
        UpdateBindings<TEntity> bindings)
    {
        _keySelector = keySelector;
        _bindings = bindings;
    }

    Expression<Func<TEntity, TKey>> ICollectionBindingSynchronizeAdapter<TEntity, TKey>.KeySelector =>
        _keySelector;

    /// <summary>
    /// Both arguments are ignored, so every matched pair gets the same bindings instance that was
    /// passed to the constructor.
    /// </summary>
    UpdateBindings<TEntity> ICollectionBindingSynchronizeAdapter<TEntity, TKey>.GetBindings(
        TEntity entity, TEntity update) => _bindings;
}
