/*
 * Two wrappers turn non-atomic group adapters into IGroupsAtomicSynchronizeAdapter, the form
 * GroupsSynchronizer takes. Both pass the selectors through unchanged and differ only in how
 * UpdateEntity produces EntityChanges.
 */
using Cyvatra.Libraries.CSharp.Updates.Adapters;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Groups;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;
using System;
using System.Linq.Expressions;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Groups.Adapters
{
    internal sealed class GroupSynchronizeAdapterWrapper<TEntity, TGroupKey, TKey> : IGroupsAtomicSynchronizeAdapter<TEntity, TGroupKey, TKey>
        where TEntity : class
    {
        private readonly IGroupsSynchronizeAdapter<TEntity, TGroupKey, TKey> _adapter;

        public GroupSynchronizeAdapterWrapper(IGroupsSynchronizeAdapter<TEntity, TGroupKey, TKey> adapter)
        {
            _adapter = adapter;
        }

        public Expression<Func<TEntity, TGroupKey>> GroupKeySelector => _adapter.GroupKeySelector;
        public Expression<Func<TEntity, TKey>> KeySelector => _adapter.KeySelector;

        public EntityChanges<TEntity> UpdateEntity(TEntity entity, TEntity update)
        {
            var isUpdated = _adapter.UpdateEntity(entity, update);
            // A boolean result cannot say which members changed, so true maps to full changes on
            // the entity and false to empty ones.
            return isUpdated 
                ? EntityChanges.Full(entity) 
                : EntityChanges.Empty(entity);
        }
    }

    /// <summary>
    /// Wraps a binding adapter, whose update logic lives in the bindings it hands out rather than
    /// in the adapter itself.
    /// </summary>
    internal sealed class GroupSynchronizeBindingAdapterWrapper<TEntity, TGroupKey, TKey> : IGroupsAtomicSynchronizeAdapter<TEntity, TGroupKey, TKey>
       where TEntity : class
    {
        private readonly IGroupsBindingSynchronizeAdapter<TEntity, TGroupKey, TKey> _adapter;

        public GroupSynchronizeBindingAdapterWrapper(IGroupsBindingSynchronizeAdapter<TEntity, TGroupKey, TKey> adapter)
        {
            _adapter = adapter;
        }

        public Expression<Func<TEntity, TGroupKey>> GroupKeySelector => _adapter.GroupKeySelector;
        public Expression<Func<TEntity, TKey>> KeySelector => _adapter.KeySelector;

        public EntityChanges<TEntity> UpdateEntity(TEntity entity, TEntity update)
        {
            // Bindings are fetched for each entity pair and passed with both entities to
            // UpdateAdapter.Apply, whose result is returned as is.
            var bindings = _adapter.GetBindings(entity, update);
            return UpdateAdapter.Apply(entity, update, bindings);
        }
    }
}
