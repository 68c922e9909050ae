/*
 * Lifts a boolean-returning collection adapter to the atomic adapter contract used by
 * CollectionsSynchronizer, reusing the inner key selector unchanged.
 */
using System;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;
using System.Linq.Expressions;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections.Adapters;

internal sealed class CollectionsSynchronizeAdapterWrapper<TEntity, TKey> : ICollectionAtomicSynchronizeAdapter<TEntity, TKey>
    where TEntity : class
{
    private readonly ICollectionSynchronizeAdapter<TEntity, TKey> _adapter;

    internal CollectionsSynchronizeAdapterWrapper(ICollectionSynchronizeAdapter<TEntity, TKey> adapter)
    {
        _adapter = adapter;
    }

    public Expression<Func<TEntity, TKey>> KeySelector => _adapter.KeySelector;

    public EntityChanges<TEntity> UpdateEntity(TEntity entity, TEntity update)
    {
        // The inner adapter changes the entity and reports only whether anything changed, so the
        // result is coarse: no change gives EntityChanges.Empty and any change gives
        // EntityChanges.Full, with no per-property detail.
        bool changed = _adapter.UpdateEntity(entity, update);
        if (!changed)
        {
            return EntityChanges.Empty(entity);
        }

        return EntityChanges.Full(entity);
    }
}
