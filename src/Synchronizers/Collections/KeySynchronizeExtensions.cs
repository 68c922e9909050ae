/*
 * Adds key-only synchronization to CollectionsSynchronizer: given just the keys that should still
 * exist, each stored entity whose key is absent is marked for removal and the rest are marked as
 * not updated. Nothing is added or updated, and neither the Allow flags nor the import mode are
 * consulted.
 */
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Tools;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Collections
{
    public partial class CollectionsSynchronizer<TEntity, TKey>
    {
        /// <summary>
        /// Синхронизация на основе ключей (только удаление)
        /// </summary>
        public async Task<IUpdatesIndex<TEntity>> SyncAsync(IEnumerable<TKey> keys, DbContext context)
        {
            var set = context.Set<TEntity>();
            return await SyncAsync(keys, set);
        }

        /// <summary>
        /// Синхронизация на основе ключей (только удаление)
        /// </summary>
        public async Task<IUpdatesIndex<TEntity>> SyncAsync(IEnumerable<TKey> keys, IQueryable<TEntity> query)
        {
            // Always loads the whole query, whatever the import mode, because every stored row
            // must be checked against the keys.
            var stored = await LoadAllAsync(query);
            return Sync(keys, stored);
        }

        /// <summary>
        /// Синхронизация на основе ключей (только удаление)
        /// </summary>
        public IUpdatesIndex<TEntity> Sync(IEnumerable<TKey> keys, IEnumerable<TEntity> stored)
        {
            // ConcurrentBag is used because Parallel.ForEach adds from several threads at once;
            // the order of entities in both bags is not preserved.
            var needRemove = new ConcurrentBag<TEntity>();
            var actual = new ConcurrentBag<TEntity>();
            // The HashSet uses the default equality of TKey, unlike the KeyContainer comparer used
            // by the entity-based Sync.
            var map = keys.ToHashSet();
            var selector = _adapter.KeySelector.Compile();
            Parallel.ForEach(stored, entity =>
            {
                var key = selector.Invoke(entity);
                if (map.Contains(key))
                {
                    actual.Add(entity);
                }
                else
                {
                    needRemove.Add(entity);
                }
            });

            return BuildRemoveIndex(needRemove, actual);
        }

        private static IUpdatesIndex<TEntity> BuildRemoveIndex(IEnumerable<TEntity> needRemove, IEnumerable<TEntity> actual)
        {
            var index = UpdatesIndex<TEntity>.Empty;
            index.Remove(needRemove);
            index.NotUpdate(actual);
            return index;
        }
    }
}
