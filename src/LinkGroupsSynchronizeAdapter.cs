/*
 * Group adapter that only keys entities by group and item key and copies no data: UpdateEntity
 * ignores the update and returns EntityChanges.For on the stored entity. Synchronizers built on it
 * match, keep or remove rows by key, with whatever EntityChanges.For reports deciding how a
 * matched entity is recorded.
 */
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Groups;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;
using System;
using System.Linq.Expressions;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Groups.Adapters
{
    public class LinkGroupsSynchronizeAdapter<TEntity, TGroupKey, TKey> : IGroupsAtomicSynchronizeAdapter<TEntity, TGroupKey, TKey>
        where TEntity : class
    {
        private readonly Expression<Func<TEntity, TGroupKey>> _groupKeySelector;
        private readonly Expression<Func<TEntity, TKey>> _keySelector;

        public LinkGroupsSynchronizeAdapter(Expression<Func<TEntity, TGroupKey>> groupKeySelector, Expression<Func<TEntity, TKey>> keySelector)
        {
            _groupKeySelector = groupKeySelector;
            _keySelector = keySelector;
        }

        Expression<Func<TEntity, TGroupKey>> IGroupsAtomicSynchronizeAdapter<TEntity, TGroupKey, TKey>.GroupKeySelector => _groupKeySelector;

        Expression<Func<TEntity, TKey>> ICollectionAtomicSynchronizeAdapter<TEntity, TKey>.KeySelector => _keySelector;

        /// <summary>
        /// The update argument is unused, so the incoming entity's values never reach the stored
        /// one through this adapter.
        /// </summary>
        EntityChanges<TEntity> ICollectionAtomicSynchronizeAdapter<TEntity, TKey>.UpdateEntity(TEntity entity, TEntity update) => EntityChanges.For(entity);
    }
}
