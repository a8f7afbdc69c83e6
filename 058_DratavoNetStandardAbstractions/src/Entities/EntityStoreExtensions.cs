/*
 * Typed lookups on IEntityStore that mirror the builder shortcuts. Each GetCollection overload
 * fills in the four type arguments of the store's generic GetCollection, for either the general
 * identifier-and-data shape or the string-keyed shape. The type arguments match those
 * EntityStoreBuilderExtensions uses. For instance, GetCollection<TData>() asks for the same
 * IEntityCollection<TData> type that AddCollection<TData> adds.
 */
namespace Dratavo.NetStandard.Abstractions.Entities
{
    using System;

    public static class EntityStoreExtensions
    {                                                                                                                      
        public static IEntityCollection<IEntity<TIdentifier, TData>, TIdentifier, TData> GetCollection<TIdentifier, TData>(this IEntityStore store)
        {                                                                                                                  
            return store.NotNull().GetCollection<IEntityCollection<IEntity<TIdentifier, TData>, TIdentifier, TData>, IEntity<TIdentifier, TData>, TIdentifier, TData>();
        }                                                                                                                  
                                                                                                                           
        public static IEntityCollection<TData> GetCollection<TData>(this IEntityStore store)                                
        {            
            return store.NotNull().GetCollection<IEntityCollection<TData>, IEntity<TData>, string, TData>();
        }

        /// <summary>
        /// Null guard shared by both overloads. It throws ArgumentNullException instead of letting
        /// the interface call fail with NullReferenceException.
        /// </summary>
        public static IEntityStore NotNull(this IEntityStore store)
        {
            return store ?? throw new ArgumentNullException(nameof(store));
        }
    }
}
