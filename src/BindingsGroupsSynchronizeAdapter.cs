/*
 * Holds a group key selector, an item key selector and one fixed set of update bindings, and
 * exposes them through the group binding adapter interface for a groups synchronizer. GetBindings
 * ignores both entities it is passed and returns the bindings given to the constructor.
 */
using Cyvatra.Libraries.CSharp.Updates.Adapters;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Groups;
using System;
using System.Linq.Expressions;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Groups.Adapters
{
    public class BindingsGroupsSynchronizeAdapter<TEntity, TGroupKey, TKey> : IGroupsBindingSynchronizeAdapter<TEntity, TGroupKey, TKey>
        where TEntity : class
    {
        private readonly Expression<Func<TEntity, TGroupKey>> _groupKeySelector;
        private readonly Expression<Func<TEntity, TKey>> _keySelector;
        private readonly UpdateBindings<TEntity> _bindings;

        public BindingsGroupsSynchronizeAdapter(
            Expression<Func<TEntity, TGroupKey>> groupKeySelector,
            Expression<Func<TEntity, TKey>> keySelector,
            UpdateBindings<TEntity> bindings)
        {
            _groupKeySelector = groupKeySelector;
            _keySelector = keySelector;
            _bindings = bindings;
        }

        /// <summary>
        /// These are explicit interface implementations, so the members are reachable only through
        /// the interfaces and not on the class itself.
        /// </summary>
        Expression<Func<TEntity, TGroupKey>> IGroupsBindingSynchronizeAdapter<TEntity, TGroupKey, TKey>.GroupKeySelector => _groupKeySelector;

        Expression<Func<TEntity, TKey>> ICollectionBindingSynchronizeAdapter<TEntity, TKey>.KeySelector => _keySelector;

        UpdateBindings<TEntity> ICollectionBindingSynchronizeAdapter<TEntity, TKey>.GetBindings(TEntity entity, TEntity update) => _bindings;
    }
}
