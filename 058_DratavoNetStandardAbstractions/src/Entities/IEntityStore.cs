/*
 * Store from which collections are fetched by their collection, entity, identifier and data types.
 */
namespace Dratavo.NetStandard.Abstractions.Entities
{
    public interface IEntityStore
    {
        TCollection GetCollection<TCollection, TEntity, TIdentifier, TData>() where TCollection : IEntityCollection<TEntity, TIdentifier, TData> where TEntity : IEntity<TIdentifier, TData>;
    }
}
