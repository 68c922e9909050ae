/*
 * Extends the atomic collection adapter with a second expression, so each entity yields both a
 * group key and a key.
 */
using System.Linq.Expressions;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Groups;

public interface IGroupsAtomicSynchronizeAdapter<TEntity, TGroupKey, TKey> : ICollectionAtomicSynchronizeAdapter<TEntity, TKey>
    where TEntity : class
{
    Expression<Func<TEntity, TGroupKey>> GroupKeySelector { get; }
}
