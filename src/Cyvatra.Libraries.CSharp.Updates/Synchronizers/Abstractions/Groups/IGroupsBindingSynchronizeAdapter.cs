/*
 * Extends the binding collection adapter with a second expression, so each entity yields both a
 * group key and a key.
 */
using System.Linq.Expressions;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Groups;

public interface IGroupsBindingSynchronizeAdapter<TEntity, TGroupKey, TKey> : ICollectionBindingSynchronizeAdapter<TEntity, TKey>
    where TEntity : class
{
    Expression<Func<TEntity, TGroupKey>> GroupKeySelector { get; }
}
