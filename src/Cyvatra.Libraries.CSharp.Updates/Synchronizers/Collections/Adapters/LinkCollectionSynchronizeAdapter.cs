/*
 * Atomic collection adapter for collections where only key membership matters: entities are
 * matched by the key selector, and UpdateEntity never touches a matched entity and always reports
 * EntityChanges.Empty whatever the update holds.
 */
using System;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;
using System.Linq.Expressions;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections.Adapters;

public class LinkCollectionSynchronizeAdapter<TEntity, TKey> :
    ICollectionAtomicSynchronizeAdapter<TEntity, TKey>
    where TEntity : class
{
    /// <summary>
    /// Held as an expression tree and exposed only through the explicit interface member.
    /// </summary>
    private readonly Expression<Func<TEntity, TKey>> _keySelector;

    public LinkCollectionSynchronizeAdapter(Expression<Func<TEntity, TKey>> keySelector)
    {
        _keySelector = keySelector;
    }

    Expression<Func<TEntity, TKey>> ICollectionAtomicSynchronizeAdapter<TEntity, TKey>.KeySelector =>
        _keySelector;

    EntityChanges<TEntity> ICollectionAtomicSynchronizeAdapter<TEntity, TKey>.UpdateEntity(
        TEntity entity, TEntity update) =>
        EntityChanges.Empty(entity);
}
