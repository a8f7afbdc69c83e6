/*
 * Registers collection factories by their four types. Each call returns a builder, so
 * registrations can be chained.
 */
namespace Dratavo.NetStandard.Abstractions.Entities
{
    using System;

    public interface IEntityStoreBuilder
    {
        IEntityStoreBuilder AddCollection<TCollection, TEntity, TIdentifier, TData>(Func<TCollection> collectionSupplier) where TCollection : IEntityCollection<TEntity, TIdentifier, TData> where TEntity : IEntity<TIdentifier, TData>;
    }
}
