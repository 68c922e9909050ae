/*
 * Lifts a binding-based collection adapter to the atomic adapter contract, turning the bindings
 * for each pair into an EntityChanges result.
 */
using System;
using Cyvatra.Libraries.CSharp.Updates.Adapters;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;
using System.Linq.Expressions;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections.Adapters;

internal sealed class CollectionsSynchronizeBindingAdapterWrapper<TEntity, TKey> : ICollectionAtomicSynchronizeAdapter<TEntity, TKey>
    where TEntity : class
{
    private readonly ICollectionBindingSynchronizeAdapter<TEntity, TKey> _adapter;

    internal CollectionsSynchronizeBindingAdapterWrapper(ICollectionBindingSynchronizeAdapter<TEntity, TKey> adapter)
    {
        _adapter = adapter;
    }
        
    public Expression<Func<TEntity, TKey>> KeySelector => _adapter.KeySelector;

    public EntityChanges<TEntity> UpdateEntity(TEntity entity, TEntity update)
    {
        // Bindings are requested for each entity and update pair, so an adapter may vary them from
        // pair to pair; UpdateAdapter.Apply then applies them to the entity and builds the
        // reported changes.
        UpdateBindings<TEntity> bindings = _adapter.GetBindings(entity, update);
        return UpdateAdapter.Apply(entity, update, bindings);
    }
}
