/*
 * Contract pairing a key-selecting expression with a step that turns a stored entity and its
 * update into UpdateBindings.
 */
using System.Linq.Expressions;
using Cyvatra.Libraries.CSharp.Updates.Adapters;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;

public interface ICollectionBindingSynchronizeAdapter<TEntity, TKey>
    where TEntity : class
{
    Expression<Func<TEntity, TKey>> KeySelector { get; }

    UpdateBindings<TEntity> GetBindings(TEntity entity, TEntity update);
}
