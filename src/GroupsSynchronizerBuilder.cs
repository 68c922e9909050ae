/*
 * Static factory methods that build a GroupsSynchronizer from selectors with a boolean updater, or
 * from one of three adapter kinds. Simple and binding adapters are first wrapped, so the
 * synchronizer always receives an atomic adapter. Presets set import modes and permissions:
 * partial import adds and updates but never removes, while sync only removes stored rows missing
 * from the import. ForSync overloads that take an adapter reuse only its selectors, replacing its
 * update logic with one that never reports a change.
 */
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Groups;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Groups.Adapters;
using System;
using System.Linq.Expressions;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Groups
{
    public class GroupsSynchronizerBuilder
    {
        /// <summary>
        /// Passes the selectors and updater to a SimpleAdapter, then continues through the adapter
        /// overload below, which wraps it.
        /// </summary>
        public static GroupsSynchronizer<TEntity, TGroupKey, TKey> Custom<TEntity, TGroupKey, TKey>(Expression<Func<TEntity, TGroupKey>> groupKeySelector, Expression<Func<TEntity, TKey>> keySelector,
            Func<TEntity, TEntity, bool> updater, Action<GroupsSynchronizerSettings>? setupAction = null)
            where TEntity : class
        {
            var adapter = new SimpleAdapter<TEntity, TGroupKey, TKey>(groupKeySelector, keySelector, updater);
            return Custom(adapter, setupAction);
        }

        public static GroupsSynchronizer<TEntity, TGroupKey, TKey> Custom<TEntity, TGroupKey, TKey>(IGroupsSynchronizeAdapter<TEntity, TGroupKey, TKey> adapter, Action<GroupsSynchronizerSettings>? setupAction)
            where TEntity : class
        {
            var atomicAdapter = new GroupSynchronizeAdapterWrapper<TEntity, TGroupKey, TKey>(adapter);
            return new GroupsSynchronizer<TEntity, TGroupKey, TKey>(atomicAdapter, setupAction);
        }

        /// <summary>
        /// Unlike the overload above, this one takes no setup callback and always applies the
        /// partial-import preset.
        /// </summary>
        public static GroupsSynchronizer<TEntity, TGroupKey, TKey> Custom<TEntity, TGroupKey, TKey>(IGroupsSynchronizeAdapter<TEntity, TGroupKey, TKey> adapter)
            where TEntity : class
        {
            var atomicAdapter = new GroupSynchronizeAdapterWrapper<TEntity, TGroupKey, TKey>(adapter);
            return new GroupsSynchronizer<TEntity, TGroupKey, TKey>(atomicAdapter, SetupForPartialImport);
        }

        public static GroupsSynchronizer<TEntity, TGroupKey, TKey> ForSync<TEntity, TGroupKey, TKey>(Expression<Func<TEntity, TGroupKey>> groupKeySelector, Expression<Func<TEntity, TKey>> keySelector)
            where TEntity : class
        {
            // The updater always returns false, so matched entities never count as changed; under
            // SetupForSync updates are disallowed anyway.
            var adapter = new SimpleAdapter<TEntity, TGroupKey, TKey>(groupKeySelector, keySelector, (TEntity target, TEntity update) => false);
            return Custom(adapter, SetupForSync);
        }

        public static GroupsSynchronizer<TEntity, TGroupKey, TKey> Custom<TEntity, TGroupKey, TKey>(
            IGroupsAtomicSynchronizeAdapter<TEntity, TGroupKey, TKey> adapter, Action<GroupsSynchronizerSettings>? setupAction = null)
            where TEntity : class
        {
            return new GroupsSynchronizer<TEntity, TGroupKey, TKey>(adapter, setupAction);
        }

        public static GroupsSynchronizer<TEntity, TGroupKey, TKey> ForPartialImport<TEntity, TGroupKey, TKey>(
            IGroupsAtomicSynchronizeAdapter<TEntity, TGroupKey, TKey> adapter, Action<GroupsSynchronizerSettings>? setupAction = null)
            where TEntity : class
        {
            // Delegate combination runs SetupForPartialImport first and then the caller's
            // callback, so the caller can override preset values; a null setupAction leaves only
            // the preset.
            return new GroupsSynchronizer<TEntity, TGroupKey, TKey>(adapter, SetupForPartialImport + setupAction);
        }

        public static GroupsSynchronizer<TEntity, TGroupKey, TKey> ForSync<TEntity, TGroupKey, TKey>(IGroupsAtomicSynchronizeAdapter<TEntity, TGroupKey, TKey> adapter)
            where TEntity : class
        {
            // Null is rejected here because the adapter's selectors are read on the next line.
            if (adapter == null) { throw new ArgumentNullException(nameof(adapter)); }
            return ForSync<TEntity, TGroupKey, TKey>(adapter.GroupKeySelector, adapter.KeySelector);
        }

        public static GroupsSynchronizer<TEntity, TGroupKey, TKey> Custom<TEntity, TGroupKey, TKey>(IGroupsBindingSynchronizeAdapter<TEntity, TGroupKey, TKey> adapter, Action<GroupsSynchronizerSettings>? setupAction = null)
            where TEntity : class
        {
            var atomicAdapter = new GroupSynchronizeBindingAdapterWrapper<TEntity, TGroupKey, TKey>(adapter);
            return new GroupsSynchronizer<TEntity, TGroupKey, TKey>(atomicAdapter, setupAction);
        }

        public static GroupsSynchronizer<TEntity, TGroupKey, TKey> ForPartialImport<TEntity, TGroupKey, TKey>(IGroupsBindingSynchronizeAdapter<TEntity, TGroupKey, TKey> adapter, Action<GroupsSynchronizerSettings>? setupAction = null)
            where TEntity : class
        {
            var atomicAdapter = new GroupSynchronizeBindingAdapterWrapper<TEntity, TGroupKey, TKey>(adapter);
            return new GroupsSynchronizer<TEntity, TGroupKey, TKey>(atomicAdapter, SetupForPartialImport + setupAction);
        }

        public static GroupsSynchronizer<TEntity, TGroupKey, TKey> ForSync<TEntity, TGroupKey, TKey>(IGroupsBindingSynchronizeAdapter<TEntity, TGroupKey, TKey> adapter)
            where TEntity : class
        {
            if (adapter == null) { throw new ArgumentNullException(nameof(adapter)); }
            return ForSync<TEntity, TGroupKey, TKey>(adapter.GroupKeySelector, adapter.KeySelector);
        }

        /// <summary>
        /// Partial mode at both levels keeps stored entities missing from the import; adds and
        /// updates pass, removals are blocked.
        /// </summary>
        private static void SetupForPartialImport(GroupsSynchronizerSettings settings)
        {
            settings.InsideGroupImportMode = Settings.ImportMode.Partial;
            settings.ImportMode = Settings.ImportMode.Partial;
            settings.AllowAdd = true;
            settings.AllowUpdate = true;
            settings.AllowRemove = false;
        }

        /// <summary>
        /// Full mode at both levels treats the import as complete; only removals are allowed, so
        /// new entities are not added and matched ones are not updated.
        /// </summary>
        private static void SetupForSync(GroupsSynchronizerSettings settings)
        {
            settings.InsideGroupImportMode = Settings.ImportMode.Full;
            settings.ImportMode = Settings.ImportMode.Full;
            settings.AllowAdd = false;
            settings.AllowUpdate = false;
            settings.AllowRemove = true;
        }
    }
}
