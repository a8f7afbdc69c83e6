/*
 * Query helpers for IEntityCollection built on its paged All(take, skip) method. All reads from
 * offset zero with int.MaxValue as the page size. Where filters that result with LINQ. NotNull is
 * the shared guard that throws ArgumentNullException for a null collection.
 */
namespace Dratavo.NetStandard.Abstractions.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class EntityCollectionExtensions
    {                 
        public static IEnumerable<TEntity> All <TEntity, TIdentifier, TData>(this IEntityCollection<TEntity, TIdentifier, TData> collection) where TEntity : IEntity<TIdentifier, TData>
        {             
            return collection.NotNull().All(int.MaxValue, skip: 0);
        }             
                      
        public static IEnumerable<TEntity> Where<TEntity, TIdentifier, TData>(this IEntityCollection<TEntity, TIdentifier, TData> collection, Func<TEntity, bool> predicate) where TEntity : IEntity<TIdentifier, TData>
        {             
            // All() here binds to the extension above. The predicate is applied by
            // Enumerable.Where to whatever the collection returns, rather than being passed into
            // the collection.
            return collection.NotNull().All().Where(predicate);
        }             
                      
        public static IEntityCollection<TEntity, TIdentifier, TData> NotNull<TEntity, TIdentifier, TData>(this IEntityCollection<TEntity, TIdentifier, TData> collection) where TEntity : IEntity<TIdentifier, TData>
        {
            return collection ?? throw new ArgumentNullException(nameof(collection));
        }
    }
}
