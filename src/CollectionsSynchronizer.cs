/*
 * Matches imported entities against stored ones by key and records in an updates index which to
 * add, update, keep or remove; nothing is saved here. The async overloads load stored rows
 * untracked, narrowing to the import's keys in partial mode, then call Sync. Sync maps stored rows
 * by key and sends extra copies to removal. It then walks the import once, keeping the first item
 * per key, and in full mode removes stored rows the import never matched. Settings flags gate each
 * kind of change.
 */
using Microsoft.EntityFrameworkCore;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Tools;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Settings;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections
{
    public partial class CollectionsSynchronizer<TEntity, TKey> where TEntity : class
    {
        private readonly ICollectionAtomicSynchronizeAdapter<TEntity, TKey> _adapter;
        private readonly Func<TEntity, TKey> _keySelector;

        /// <summary>
        /// Set in the internal constructor and guarded against null by the Settings setter; the
        /// protected constructor leaves this and the readonly fields unset.
        /// </summary>
        private CollectionsSynchronizerSettings _settings;

        protected CollectionsSynchronizer()
        {
        }

        internal CollectionsSynchronizer(ICollectionAtomicSynchronizeAdapter<TEntity, TKey> adapter, Action<CollectionsSynchronizerSettings>? setupAction = null)
        {
            _adapter = adapter;
            // Compiled once so that key lookups in Sync run as delegates, while the expression
            // form stays on _adapter for building the database filter.
            _keySelector = adapter.KeySelector.Compile();

            Settings = new CollectionsSynchronizerSettings();
            setupAction?.Invoke(Settings);
        }

        public CollectionsSynchronizerSettings Settings
        {
            get => _settings;
            set
            {
                if (value == null) { throw new ArgumentNullException($"Cannot assign null to {nameof(Settings)}"); }
                _settings = value;
            }
        }

        public async Task<IUpdatesIndex<TEntity>> SyncAsync(IEnumerable<TEntity> import, DbContext context)
        {
            var set = context.Set<TEntity>();
            return await SyncAsync(import, set);
        }

        public async Task<IUpdatesIndex<TEntity>> SyncAsync(IEnumerable<TEntity> import, IQueryable<TEntity> query)
        {
            var keys = import.Select(e => _keySelector.Invoke(e)).ToArray();
            var stored = await LoadStoredAsync(keys, query);
            return Sync(import, stored);
        }

        private async Task<IEnumerable<TEntity>> LoadStoredAsync(IEnumerable<TKey> keys, IQueryable<TEntity> query)
        {
            // Partial mode loads only rows whose keys appear in the import; any other mode loads
            // the whole query, which full mode needs to find rows to remove.
            if (Settings.ImportMode == ImportMode.Partial)
            {
                return await LoadSpecificAsync(keys, query);
            }
            return await LoadAllAsync(query);
        }

        private static async Task<TEntity[]> LoadAllAsync(IQueryable<TEntity> query)
        {
            return await query.AsNoTracking().ToArrayAsync();
        }

        private Task<TEntity[]> LoadSpecificAsync(IEnumerable<TKey> keys, IQueryable<TEntity> query)
        {
            // The key expression rather than the compiled delegate is used, so the filter can be
            // passed to Where on the IQueryable.
            var predicate = keys.BuildContainsPredicate(_adapter.KeySelector);
            return query.Where(predicate).AsNoTracking().ToArrayAsync();
        }

        public IUpdatesIndex<TEntity> Sync(IEnumerable<TEntity> import, IEnumerable<TEntity> stored)
        {
            var index = UpdatesIndex<TEntity>.Empty;

            var uniqueMap = BuildMapWithoutDuplicates(stored, index);

            // Only the first import item for each key is used and later items with the same key
            // are ignored; for example, import keys [1, 2, 1] yield one item for key 1 (the first)
            // and one for key 2.
            var unique = import.GroupBy(e => _keySelector.Invoke(e)).Select(e => e.First());
            foreach (var current in unique)
            {
                var key = new KeyContainer<TKey>(_keySelector.Invoke(current));
                if (uniqueMap.TryGetValue(key, out var old))
                {
                    // Removing matched keys leaves in uniqueMap only stored entities with no
                    // import counterpart, which the full-mode step below hands to removal.
                    uniqueMap.Remove(key);
                    var changes = _adapter.UpdateEntity(old, current);
                    if (changes.Any)
                    {
                        index.Update(changes, Settings.AllowUpdate);
                    }
                    else
                    {
                        index.NotUpdate(old);
                    }
                }
                else
                {
                    index.Add(current, Settings.AllowAdd);
                }
            }

            if (Settings.ImportMode == ImportMode.Full) // Если наш импорт не содержит всех сущностей, то удаление ненужных сущностей происходить не должно.
            {
                var oldEntitiesForRemoving = uniqueMap.Values;
                index.Remove(oldEntitiesForRemoving, Settings.AllowRemove);
            }
            return index;
        }

        private Dictionary<KeyContainer<TKey>, TEntity> BuildMapWithoutDuplicates(IEnumerable<TEntity> stored, IUpdatesIndex<TEntity> index)
        {
            var comparator = new KeyContainer<TKey>.Comparator();
            var map = new Dictionary<KeyContainer<TKey>, TEntity>(comparator);

            var keyGroups = stored.GroupBy(e => _keySelector.Invoke(e));
            foreach (var keyGroup in keyGroups)
            {
                // Every stored entity after the first with the same key is queued for removal in
                // any import mode, gated only by AllowRemove.
                var duplicates = keyGroup.Skip(1);
                if (duplicates.Any())
                {
                    index.Remove(duplicates, Settings.AllowRemove);
                }
                var key = new KeyContainer<TKey>(keyGroup.Key);
                var value = keyGroup.First();
                if (value == null) { continue; }
                map.Add(key, value);
            }
            return map;
        }
    }
}
