/*
 * Shortcut registrations for IEntityStoreBuilder that spell out the four type arguments of its
 * generic AddCollection for two common shapes. The two-type-argument form uses the general
 * IEntity<TIdentifier, TData> entity and collection interfaces. The one-type-argument form uses
 * the string-keyed IEntityCollection<TData> and IEntity<TData>. Both pass the builder through
 * NotNull first, then return what the builder's AddCollection returns, so calls chain.
 */
namespace Dratavo.NetStandard.Abstractions.Entities
{
    using System;

    public static class EntityStoreBuilderExtensions
    {                                                                                                                                  
        public static IEntityStoreBuilder AddCollection<TIdentifier, TData>(this IEntityStoreBuilder builder, Func<IEntityCollection<IEntity<TIdentifier, TData>, TIdentifier, TData>> collectionSupplier)
        {                                                                                                                              
            // Example: AddCollection<int, Order>(supplier) forwards as
            // AddCollection<IEntityCollection<IEntity<int, Order>, int, Order>, IEntity<int,
            // Order>, int, Order>(supplier).
            return builder.NotNull().AddCollection<IEntityCollection<IEntity<TIdentifier, TData>, TIdentifier, TData>, IEntity<TIdentifier, TData>, TIdentifier, TData>(collectionSupplier);
        }                                                                                                                              
                                                                                                                                       
        public static IEntityStoreBuilder AddCollection<TData>(this IEntityStoreBuilder builder, Func<IEntityCollection<TData>> collectionSupplier)
        {                                                                                                                              
            // Here the identifier type is fixed to string, matching IEntity<TData>, which derives
            // from IEntity<string, TData>.
            return builder.NotNull().AddCollection<IEntityCollection<TData>, IEntity<TData>, string, TData>(collectionSupplier);
        }                                                                                                                              
                                                                                                                                       
        /// <summary>
        /// Returns the builder unchanged so it can start a call chain, or throws
        /// ArgumentNullException when it is null.
        /// </summary>
        public static IEntityStoreBuilder NotNull(this IEntityStoreBuilder builder)                                                    
        {                                                                                                                              
            return builder ?? throw new ArgumentNullException(nameof(builder));                                       
        }                                                                                                                              
    }                                                                                                                                  
}
