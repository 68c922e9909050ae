/*
 * Turns a GroupBy result into the KeyContainer-keyed dictionary form that GroupsSynchronizer works
 * with, keeping each grouping itself as the value rather than a copied list.
 */
using System.Linq.Expressions;

namespace Cyvatra.Libraries.CSharp.Updates.Synchronizers.Groups;

using Tools;

internal static class GroupsSynchronizerExtensions
{
    internal static Dictionary<KeyContainer<TGroupKey>, IEnumerable<TEntity>> ToDictionary<TGroupKey, TEntity>(
        this IEnumerable<IGrouping<TGroupKey, TEntity>> entities)
    {
        Dictionary<KeyContainer<TGroupKey>, IEnumerable<TEntity>> dictionary
            = new(new KeyContainer<TGroupKey>.Comparator());

        foreach (IGrouping<TGroupKey, TEntity> entity in entities)
        {
            KeyContainer<TGroupKey> key = new(entity.Key);
            IEnumerable<TEntity> value = entity.AsEnumerable();
            
            // Add throws if the comparator treats two grouping keys as equal.
            dictionary.Add(key, value);
        }
        
        return dictionary;
    }
}
