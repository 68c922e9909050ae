/*
 * Contract pairing an expression that selects an entity's key with an update step returning
 * EntityChanges for that entity.
 */
using System.Linq.Expressions;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions.Collections;

public interface ICollectionAtomicSynchronizeAdapter<TEntity, TKey>
    where TEntity : class
{
    Expression<Func<TEntity, TKey>> KeySelector { get; }

    EntityChanges<TEntity> UpdateEntity(TEntity entity, TEntity update);
}
