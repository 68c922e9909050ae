/*
 * Groups two key maps over one key type: targets and sources.
 */
namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Abstractions;

public interface ILinksStorage<TTarget, TSource, TKey>
{
    ILinksMap<TTarget, TKey> Target { get; }
    ILinksMap<TSource, TKey> Source { get; }
}
