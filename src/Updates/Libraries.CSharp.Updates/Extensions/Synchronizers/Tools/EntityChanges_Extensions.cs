/*
 * Adds a property to an EntityChanges record by name, building at runtime the lambda e =>
 * (object)e.Property that the record's expression-based Add accepts.
 */
using System;
using System.Linq.Expressions;
using Cyvatra.Libraries.CSharp.Updates.Synchronizers.Tools;

namespace Cyvatra.Libraries.CSharp.Updates.Extensions.Synchronizers.Tools
{
    internal static class EntityChanges_Extensions
    {
        internal static EntityChanges<TEntity> Add<TEntity>(this EntityChanges<TEntity> changes, string propertyName)
            where TEntity : class
        {
            var propertySelector = CreatePropertySelector<TEntity>(propertyName);
            changes.Add(propertySelector);
            return changes;
        }

        private static Expression<Func<TEntity, object>> CreatePropertySelector<TEntity>(string propertyName)
            where TEntity : class
        {
            var parameter = Expression.Parameter(typeof(TEntity), "e");
            // Expression.Property throws ArgumentException when TEntity has no property with this
            // name.
            var propertyAccess = Expression.Property(parameter, propertyName);
            // Boxing to object lets value-type properties fit the Func<TEntity, object> selector
            // type.
            var convert = Expression.Convert(propertyAccess, typeof(object));
            return Expression.Lambda<Func<TEntity, object>>(convert, parameter);
        }
    }
}
