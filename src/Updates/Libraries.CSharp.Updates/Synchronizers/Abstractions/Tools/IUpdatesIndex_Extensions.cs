/*
 * Extension methods around an updates index that sorts entities into added, updated, removed and
 * not-updated buckets. SaveAsync turns those buckets into one EF Core transaction: added rows are
 * inserted with timestamps, updated rows are attached with only their changed properties marked,
 * and removed rows are deleted or soft-deleted. Under soft removal, soft-deleted rows that were
 * updated or left unchanged are revived. The Add, Update, Remove and NotUpdate overloads funnel
 * into the interface's params methods, and an isAllow flag diverts rejected entities into the
 * not-updated bucket. Collect and Link read the buckets back, and one index can absorb another's
 * buckets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Cyvatra.Libraries.CSharp.Abstractions.Db;
using Cyvatra.Libraries.CSharp.Extensions;
using Cyvatra.Libraries.CSharp.Updates.Extensions;
using Cyvatra.Libraries.CSharp.Updates.Extensions.Synchronizers.Tools;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Tools
{
    public static class IUpdatesIndex_Extensions
    {
        #region Methods

        #region Link

        /// <summary>
        /// Only forwards all five arguments into a new LinksStorage; no work happens here.
        /// </summary>
        public static ILinksStorage<TEntity, TSource, TKey> Link<TEntity, TSource, TKey>(
            this IUpdatesIndex<TEntity> index,
            Expression<Func<TEntity, TKey>> targetKeySelector,
            IEnumerable<TSource> source,
            Expression<Func<TSource, TKey>> sourceKeySelector,
            bool replace = false)
            where TEntity : class
            => new LinksStorage<TEntity, TSource, TKey>(index, targetKeySelector, source, sourceKeySelector, replace);

        /// <summary>
        /// Builds a map from target key to entity over every entity that is not removed, in added,
        /// updated, not-updated order. The expression is compiled again on each call, and replace
        /// goes to ToSortedDictionary together with the compiled key selector and an identity value
        /// selector.
        /// </summary>
        public static ILinksMap<TEntity, TKey> Link<TEntity, TKey>(
            this IUpdatesIndex<TEntity> index,
            Expression<Func<TEntity, TKey>> targetKeySelector,
            bool replace = false)
            where TEntity : class
        {
            var collection = index.CollectExceptRemoved();
            var targetKeySelectorCompiled = targetKeySelector.Compile();
            var sortedDictionary = collection.ToSortedDictionary(targetKeySelectorCompiled, e => e, replace);
            return new LinksMap<TEntity, TKey>(sortedDictionary);
        }

        #endregion

        #region SaveAsync

        /// <summary>
        /// Writes all buckets in one transaction; if anything throws before CommitAsync, the
        /// finally block disposes the uncommitted transaction, which rolls it back.
        /// </summary>
        public static async Task SaveAsync<TEntity>(this IUpdatesIndex<TEntity> index, DbContext context, bool useSoftRemoval = false)
            where TEntity : class, IDataType<long>
        {
            // Detaching everything first means instances tracked by earlier work on this context
            // cannot clash with the ones attached here; any unsaved changes already on the context
            // are discarded as well.
            context.ChangeTracker.Clear();

            var transaction = await context.Database.BeginTransactionAsync();
            try
            {
                var set = context.Set<TEntity>();

                await ProcessAddedAsync(index, set, useSoftRemoval);

                ProcessUpdated(index, set, useSoftRemoval);
                ProcessNotUpdated(index, set, useSoftRemoval);

                // Removals are processed last, so their state changes land after any made by the
                // added, updated and not-updated steps.
                ProcessRemoved(index, set, useSoftRemoval);

                // Nothing reaches the database until this single SaveChangesAsync, which writes
                // every queued change inside the transaction.
                await context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            finally
            {
                if (transaction is not null)
                    await transaction.DisposeAsync();
            }
        }

        #region Added

        private static async Task ProcessAddedAsync<TEntity>(IUpdatesIndex<TEntity> index, DbSet<TEntity> set, bool useSoftRemoval)
            where TEntity : class, IDataType<long>
        {
            if (!index.HasAdded)
                return;

            var forAdding = index.WasAdded;
            await AddAsync(set, forAdding, useSoftRemoval);
        }

        private static async Task AddAsync<TEntity>(DbSet<TEntity> set, IReadOnlyCollection<TEntity> entities, bool useSoftRemoval)
           where TEntity : class, IDataType<long>
        {
            foreach (var entity in entities)
            {
                // Each stamp reads the clock separately, so CreatedAt and UpdatedAt can differ by
                // a few ticks.
                entity.CreatedAt = DateTime.UtcNow;
                entity.UpdatedAt = DateTime.UtcNow;

                if (useSoftRemoval)
                    ProcessAddedWithSoftRemoval(entity);
            }

            // AddRangeAsync marks the whole collection Added; the rows are inserted by the
            // SaveChangesAsync call in SaveAsync.
            await set.AddRangeAsync(entities);
        }

        /// <summary>
        /// With soft removal, an entity added while flagged deleted is inserted as live: Deleted
        /// becomes false and DeletedAt null.
        /// </summary>
        private static void ProcessAddedWithSoftRemoval<TEntity>(TEntity entity)
            where TEntity : class, IDataType<long>
        {
            if (!entity.Deleted)
                return;

            entity.UpdateDeleted(false);
        }

        #endregion

        #region Updated

        private static void ProcessUpdated<TEntity>(IUpdatesIndex<TEntity> index, DbSet<TEntity> set, bool useSoftRemoval)
            where TEntity : class, IDataType<long>
        {
            if (!index.HasUpdated)
                return;

            var forUpdating = index.WasUpdatedWithChanges;
            foreach (var changeItem in forUpdating)
            {
                var entity = changeItem.Entity;
                // Attach tracks an entity whose key is set as Unchanged, so only the properties
                // that Apply marks below are written.
                var entry = set.Attach(entity);

                Apply(entry, changeItem);

                // Under soft removal, updating a soft-deleted entity also revives it; SetDeleted
                // does nothing when it is not deleted.
                if (useSoftRemoval)
                    SetDeleted(entry, false);
            }
        }

        /// <summary>
        /// An empty change record leaves the entry untouched. A full update marks every non-key
        /// property, and otherwise only the listed properties are marked. UpdatedAt is stamped and
        /// marked whenever anything changes.
        /// </summary>
        internal static void Apply<TEntity>(EntityEntry<TEntity> entry, EntityChanges<TEntity> changes)
            where TEntity : class, IDataType<long>
        {
            if (changes.IsEmpty)
                return;

            entry.Entity.UpdatedAt = DateTime.UtcNow;
            entry.Property(e => e.UpdatedAt).IsModified = true;

            if (changes.IsFullUpdate)
            {
                foreach (var propertyItem in entry.Properties)
                {
                    // Key properties are skipped because EF Core refuses to mark a key of a
                    // tracked entity as modified.
                    if (propertyItem.Metadata.IsKey())
                        continue;

                    propertyItem.IsModified = true;
                }
            }
            else
            {
                // Only the properties named in the change record are marked; UpdatedAt stays
                // marked from above.
                foreach (var propertyItem in changes.Properties)
                    entry.Property(propertyItem).IsModified = true;
            }
        }

        #endregion

        #region NotUpdated

        private static void ProcessNotUpdated<TEntity>(IUpdatesIndex<TEntity> index, DbSet<TEntity> set, bool useSoftRemoval)
            where TEntity : class, IDataType<long>
        {
            if (!index.HasNotUpdated)
                return;

            // The not-updated bucket needs no write unless soft removal is on, and then its only
            // effect is reviving soft-deleted rows.
            if (!useSoftRemoval)
                return;

            var nonUpdated = index.WasNotUpdated;
            ProcessNonUpdatedWithSoftRemoval(nonUpdated, set);
        }

        private static void ProcessNonUpdatedWithSoftRemoval<TEntity>(IEnumerable<TEntity> nonUpdated, DbSet<TEntity> set)
            where TEntity : class, IDataType<long>
        {
            var deleted = nonUpdated.Where(e => e.Deleted);
            // The Where is lazy, so the IsNullOrEmpty check and the loop each run the filter over
            // nonUpdated.
            if (deleted.IsNullOrEmpty())
                return;

            foreach (var entity in deleted)
            {
                // Entities whose Id is 0, the default for long, are skipped and never attached.
                if (entity.Id == default)
                    continue;

                SetDeleted(entity, false, set);
            }
        }

        #endregion

        #region Removed

        private static void ProcessRemoved<TEntity>(IUpdatesIndex<TEntity> index, DbSet<TEntity> set, bool useSoftRemoval)
            where TEntity : class, IDataType<long>
        {
            if (!index.HasRemoved)
                return;

            var forRemoving = index.WasRemoved;
            if (useSoftRemoval)
                ProcessSoftRemoved(forRemoving, set);
            else
                ProcessHardRemoved(forRemoving, set);
        }

        /// <summary>
        /// Soft removal writes an update instead of a delete, setting Deleted, DeletedAt and
        /// UpdatedAt; entities that are already deleted are left alone.
        /// </summary>
        private static void ProcessSoftRemoved<TEntity>(IEnumerable<TEntity> forRemoving, DbSet<TEntity> set)
            where TEntity : class, IDataType<long>
        {
            foreach (var entity in forRemoving)
                SetDeleted(entity, true, set);
        }

        /// <summary>
        /// Checks the flag before attaching, so an entity already in the requested state is never
        /// tracked and produces no write.
        /// </summary>
        private static void SetDeleted<TEntity>(TEntity entity, bool deleted, DbSet<TEntity> set)
            where TEntity : class, IDataType<long>
        {
            if (entity.Deleted == deleted)
                return;

            var entry = set.Attach(entity);

            SetDeleted(entry, deleted);
        }

        private static void SetDeleted<TEntity>(EntityEntry<TEntity> entry, bool deleted)
            where TEntity : class, IDataType<long>
        {
            // The repeated check serves ProcessUpdated, which calls this overload directly with an
            // entry that is already attached.
            if (entry.Entity.Deleted == deleted)
                return;

            entry.Entity.UpdateDeleted(deleted);

            entry.Property(e => e.Deleted).IsModified = true;
            entry.Property(e => e.DeletedAt).IsModified = true;

            entry.Entity.UpdatedAt = DateTime.UtcNow;
            entry.Property(e => e.UpdatedAt).IsModified = true;
        }

        /// <summary>
        /// RemoveRange marks each entity Deleted, attaching any that are untracked, so
        /// SaveChangesAsync issues deletes by key.
        /// </summary>
        private static void ProcessHardRemoved<TEntity>(IEnumerable<TEntity> forRemoving, DbSet<TEntity> set)
            where TEntity : class, IDataType<long>
        {
            set.RemoveRange(forRemoving);
        }
        #endregion

        #endregion

        #region extension for record

        #region Add

        /// <summary>
        /// The isAllow overloads below share one rule: when isAllow is false, the entities go to
        /// NotUpdate, so rejected entities land in the not-updated bucket instead of being dropped.
        /// </summary>
        public static void Add<TEntity>(this IUpdatesIndex<TEntity> index, TEntity entity, bool isAllow)
            where TEntity : class
            => index.Add(isAllow, entity);

        public static void Add<TEntity>(this IUpdatesIndex<TEntity> index, bool isAllow, params TEntity[] entities)
            where TEntity : class
            => index.Add(entities, isAllow);

        public static void Add<TEntity>(this IUpdatesIndex<TEntity> index, IEnumerable<TEntity> entities)
            where TEntity : class
        {
            if (entities.IsNullOrEmpty())
                return;

            foreach (var entityItem in entities)
                index.Add(entityItem);
        }

        public static void Add<TEntity>(this IUpdatesIndex<TEntity> index, IEnumerable<TEntity> entities, bool isAllow)
            where TEntity : class
        {
            if (isAllow)
                index.Add(entities);
            else
                index.NotUpdate(entities);
        }

        #endregion

        #region Update

        public static void Update<TEntity>(this IUpdatesIndex<TEntity> index, TEntity entity, bool isAllow)
            where TEntity : class
            => index.Update(isAllow, entity);

        /// <summary>
        /// Plain entities are wrapped with EntityChanges.Full before they reach the interface's
        /// change-based Update.
        /// </summary>
        public static void Update<TEntity>(this IUpdatesIndex<TEntity> index, params TEntity[] entities)
            where TEntity : class
        {
            foreach (var entityItem in entities)
                index.Update(EntityChanges.Full(entityItem));
        }

        public static void Update<TEntity>(this IUpdatesIndex<TEntity> index, EntityChanges<TEntity> changes, bool isAllow)
            where TEntity : class
            => index.Update(isAllow, changes);

        public static void Update<TEntity>(this IUpdatesIndex<TEntity> index, bool isAllow, params EntityChanges<TEntity>[] changes)
            where TEntity : class
        {
            if (isAllow)
                index.Update(changes);
            else
            {
                // Rejected change records keep only their entities; the listed properties are
                // discarded.
                var entities = changes.Select(e => e.Entity);
                index.NotUpdate(entities);
            }
        }

        public static void Update<TEntity>(this IUpdatesIndex<TEntity> index, bool isAllow, params TEntity[] entities)
            where TEntity : class
        {
            if (isAllow)
                index.Update(entities);
            else
                index.NotUpdate(entities);
        }

        public static void Update<TEntity>(this IUpdatesIndex<TEntity> index, IEnumerable<TEntity> entities)
            where TEntity : class
        {
            if (entities.IsNullOrEmpty())
                return;

            // Materialising to an array routes the call to the params TEntity[] overload above
            // rather than back to this one.
            index.Update(entities.ToArray());
        }

        public static void Update<TEntity>(this IUpdatesIndex<TEntity> index, IEnumerable<TEntity> entities, bool isAllow)
            where TEntity : class
        {
            if (isAllow)
                index.Update(entities);
            else
                index.NotUpdate(entities);
        }

        public static void Update<TEntity>(this IUpdatesIndex<TEntity> index, IEnumerable<EntityChanges<TEntity>> changes)
            where TEntity : class
        {
            if (changes.IsNullOrEmpty())
                return;

            foreach (var entityItem in changes)
                index.Update(entityItem);
        }

        #endregion

        #region Remove

        public static void Remove<TEntity>(this IUpdatesIndex<TEntity> index, bool isAllow, params TEntity[] entities)
            where TEntity : class
        {
            if (isAllow)
                index.Remove(entities);
            else
                index.NotUpdate(entities);
        }

        public static void Remove<TEntity>(this IUpdatesIndex<TEntity> index, IEnumerable<TEntity> entities)
            where TEntity : class
        {
            if (entities.IsNullOrEmpty())
                return;

            // ToArray makes this call bind to the interface's params Remove.
            index.Remove(entities.ToArray());
        }

        public static void Remove<TEntity>(this IUpdatesIndex<TEntity> index, IEnumerable<TEntity> entities, bool isAllow)
            where TEntity : class
        {
            if (isAllow)
                index.Remove(entities);
            else
                index.NotUpdate(entities);
        }

        #endregion

        #region NotUpdate

        public static void NotUpdate<TEntity>(this IUpdatesIndex<TEntity> index, IEnumerable<TEntity> entities)
            where TEntity : class
        {
            // Unlike the other sequence overloads, this one has no empty check: an empty sequence
            // reaches NotUpdate as an empty array, and a null one makes ToArray throw
            // ArgumentNullException.
            index.NotUpdate(entities.ToArray());
        }
        #endregion

        #endregion

        #region Collect

        /// <summary>
        /// Everything but the removed bucket; Link builds its map from this.
        /// </summary>
        public static IEnumerable<TEntity> CollectExceptRemoved<TEntity>(this IUpdatesIndex<TEntity> index)
            where TEntity : class
            => index.Collect(
                needAdded: true,
                needUpdated: true,
                needRemoved: false,
                needNotUpdated: true);

        /// <summary>
        /// Only the changed buckets; not-updated entities are always excluded, whatever the flags.
        /// </summary>
        public static IEnumerable<TEntity> CollectChanges<TEntity>(
            this IUpdatesIndex<TEntity> index,
            bool needAdded = true,
            bool needUpdated = true,
            bool needRemoved = true)
            where TEntity : class
            => index.Collect(needAdded, needUpdated, needRemoved, false);


        /// <summary>
        /// Concatenates the requested buckets into a new list in added, updated, removed,
        /// not-updated order; an entity held in several buckets appears once for each.
        /// </summary>
        public static IEnumerable<TEntity> Collect<TEntity>(
            this IUpdatesIndex<TEntity> index,
            bool needAdded = true,
            bool needUpdated = true,
            bool needRemoved = true,
            bool needNotUpdated = true)
            where TEntity : class
        {
            var result = new List<TEntity>();

            if (needAdded)
                result.AddRange(index.WasAdded);

            if (needUpdated)
                result.AddRange(index.WasUpdated);

            if (needRemoved)
                result.AddRange(index.WasRemoved);

            if (needNotUpdated)
                result.AddRange(index.WasNotUpdated);

            return result;
        }
        #endregion

        #region work between index

        /// <summary>
        /// Replays right's buckets into left through the sequence overloads, passing change records
        /// rather than bare entities so partial updates stay partial; right is only read.
        /// </summary>
        public static void Add<TEntity>(
            this IUpdatesIndex<TEntity> left,
            IUpdatesIndex<TEntity> right)
            where TEntity : class
        {
            left.Add(right.WasAdded);
            left.Update(right.WasUpdatedWithChanges);
            left.NotUpdate(right.WasNotUpdated);
            left.Remove(right.WasRemoved);
        }
        #endregion

        #endregion
    }
}
