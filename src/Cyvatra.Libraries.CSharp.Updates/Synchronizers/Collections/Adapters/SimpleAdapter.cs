/*
 * Minimal collection adapter built from a key selector expression and an updater delegate; the
 * builder uses it for the delegate form of Custom and for ForSync.
 */
using System;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;
using System.Linq.Expressions;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections.Adapters;

internal class SimpleAdapter<TEntity, TKey> : ICollectionSynchronizeAdapter<TEntity, TKey>
    where TEntity : class
{
    private readonly Expression<Func<TEntity, TKey>> _keySelector;
    private readonly Func<TEntity, TEntity, bool> _updater;

    internal SimpleAdapter(
        Expression<Func<TEntity, TKey>> keySelector,
        Func<TEntity, TEntity, bool> updater)
    {
        _keySelector = keySelector;
        _updater = updater;
    }

    Expression<Func<TEntity, TKey>> ICollectionSynchronizeAdapter<TEntity, TKey>.KeySelector => _keySelector;

    bool ICollectionSynchronizeAdapter<TEntity, TKey>.UpdateEntity(TEntity entity, TEntity update)
    {
        // The delegate both changes the entity from the update and returns whether it changed
        // anything; ForSync passes a delegate that always returns false.
        return _updater.Invoke(entity, update);
    }
}
