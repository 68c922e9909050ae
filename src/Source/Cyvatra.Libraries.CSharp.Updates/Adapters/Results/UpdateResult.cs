/*
 * Immutable pair of an entity and a changed flag, both set only by the constructor.
 */
namespace Cyvatra.Libraries.CSharp.Updates.Adapters.Results;

public class UpdateResult<T>
{
    public UpdateResult(T entity, bool changed)
    {
        Entity = entity;
        Changed = changed;
    }

    public T Entity { get; }
    public bool Changed { get; }
}
