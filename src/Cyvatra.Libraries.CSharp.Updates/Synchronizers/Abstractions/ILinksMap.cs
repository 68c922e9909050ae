/*
 * Read-only lookup from keys to entities, with key and value sequences, a membership test and two
 * lookup forms.
 */
namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions;

public interface ILinksMap<TEntity, TKey>
{
    IEnumerable<TKey> Keys { get; }
    IEnumerable<TEntity> Values { get; }

    bool Contains(TKey key);
    TEntity? GetOrDefault(TKey key);
    bool TryGetValue(TKey key, out TEntity entity);
}
