/*
 * Contract for four entity buckets: added, updated (held as change records), removed and
 * not-updated. Default members derive the Has flags and the plain updated entities from those
 * collections. The + operator merges two indexes by replaying both into one taken from
 * UpdatesIndex<T>.Empty.
 */
using System.Collections.Generic;
using System.Linq;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Tools
{
    public interface IUpdatesIndex<T>
        where T : class
    {
        /// <summary>
        /// left is replayed before right, and this code does not change either operand.
        /// </summary>
        public static IUpdatesIndex<T> operator +(IUpdatesIndex<T> left, IUpdatesIndex<T> right)
        {
            var result = UpdatesIndex<T>.Empty;

            result.Add(left);
            result.Add(right);

            return result;
        }

        #region Properties

        #region [Update]  HasUpdates

        /// <summary>
        /// Not-updated entities do not count as updates.
        /// </summary>
        public bool HasUpdates => this.HasAdded || this.HasUpdated || this.HasRemoved;

        #endregion

        #region [Create]  Added

        IReadOnlyCollection<T> WasAdded { get; }
        public bool HasAdded => this.WasAdded.Any();

        #endregion

        #region [Update]  Updated

        IReadOnlyCollection<EntityChanges<T>> WasUpdatedWithChanges { get; }

        public bool	HasUpdated => WasUpdatedWithChanges.Any();

        /// <summary>
        /// Projects the change records to their entities into a new array on every read.
        /// </summary>
        public IReadOnlyCollection<T> WasUpdated => this.WasUpdatedWithChanges
            .Select(e => e.Entity)
            .ToArray();
        #endregion

        #region [Remove]  Deleted

        IReadOnlyCollection<T> WasRemoved { get; }
        public bool HasRemoved => this.WasRemoved.Any();

        #endregion

        #region [Not Update]  NotUpdated

        IReadOnlyCollection<T> WasNotUpdated { get; }
        public bool	HasNotUpdated => WasNotUpdated.Any();

        #endregion

        #endregion

        #region Methods

        #region Add
        void Add(params T[] entities);

        void ClearAdded();
        #endregion

        #region Update
        /// <summary>
        /// Takes a change record rather than an entity, so callers can say which properties
        /// changed; the extensions wrap plain entities for it.
        /// </summary>
        void Update(EntityChanges<T> changes);

        void ClearUpdated();
        #endregion

        #region Remove
        void Remove(params T[] entities);

        void ClearRemoved();
        #endregion

        #region Not Update
        void NotUpdate(params T[] entities);

        void ClearNotUpdated();
        #endregion

        #endregion
    }
}
