/*
 * Extends the collection-level SimpleAdapter, which receives the item key selector and updater,
 * with a group key selector, so the same updater can serve group synchronizers through
 * IGroupsSynchronizeAdapter.
 */
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Groups;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections.Adapters;
using System;
using System.Linq.Expressions;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Groups.Adapters
{
    internal sealed class SimpleAdapter<TEntity, TGroupKey, TKey> : SimpleAdapter<TEntity, TKey>, IGroupsSynchronizeAdapter<TEntity, TGroupKey, TKey>
        where TEntity : class
    {
        private readonly Expression<Func<TEntity, TGroupKey>> groupKeySelector;

        internal SimpleAdapter(Expression<Func<TEntity, TGroupKey>> groupKeySelector, Expression<Func<TEntity, TKey>> keySelector, Func<TEntity, TEntity, bool> updater)
            : base(keySelector, updater)
        {
            this.groupKeySelector = groupKeySelector;
        }

        /// <summary>
        /// Explicit implementation, so the group selector is visible only through the interface.
        /// </summary>
        Expression<Func<TEntity, TGroupKey>> IGroupsSynchronizeAdapter<TEntity, TGroupKey, TKey>.GroupKeySelector => this.groupKeySelector;
    }
}
