/*
 * Contract pairing a key-selecting expression with an update step that takes two entities and
 * returns a bool.
 */
using System.Linq.Expressions;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;

public interface ICollectionSynchronizeAdapter<TEntity, TKey>
    where TEntity : class
{
    Expression<Func<TEntity, TKey>> KeySelector { get; }

    bool UpdateEntity(TEntity entity, TEntity update);
}
