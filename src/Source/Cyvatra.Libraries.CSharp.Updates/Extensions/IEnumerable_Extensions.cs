/*
 * Builds expression-tree predicates that test whether a key taken from an entity is, or is not, in
 * a given key collection. The results can be passed to a LINQ Where call.
 * BuildNotContainsPredicate reuses the contains lambda and wraps its body in a negation.
 */
using System.Linq;
using System.Linq.Expressions;

namespace System.Collections.Generic;

public static class IEnumerable_Extensions
{
    internal static Expression<Func<TEntity, bool>> BuildContainsPredicate<TEntity, TKey>(this IEnumerable<TKey> keys, Expression<Func<TEntity, TKey>> keySelector)
    {
        var entityParameter = Expression.Parameter(typeof(TEntity), "entity");

        // The selector is invoked rather than inlined, so the body holds an invocation node around
        // the caller's lambda.
        var keySelectorInvocation = Expression.Invoke(keySelector, entityParameter);

        // The constant is typed by the runtime type of keys, for example List<int>, while Contains
        // is resolved as Enumerable.Contains<TKey>.
        var keysConstant = Expression.Constant(keys, keys.GetType());
        var predicateBody = Expression.Call(
            typeof(Enumerable),
            nameof(Enumerable.Contains),
            new[] { typeof(TKey), },
            keysConstant, keySelectorInvocation);

        return Expression.Lambda<Func<TEntity, bool>>(predicateBody, entityParameter);
    }

    internal static Expression<Func<TEntity, bool>> BuildNotContainsPredicate<TEntity, TKey>(this IEnumerable<TKey> keys, Expression<Func<TEntity, TKey>> keySelector)
    {
        var originalPredicate = BuildContainsPredicate<TEntity, TKey>(keys, keySelector);

        var notPredicateBody = Expression.Not(originalPredicate.Body);

        // The original parameter object must be reused; a fresh parameter would leave the negated
        // body bound to a parameter the new lambda does not declare.
        return Expression.Lambda<Func<TEntity, bool>>(notPredicateBody, originalPredicate.Parameters.First());
    }
}
