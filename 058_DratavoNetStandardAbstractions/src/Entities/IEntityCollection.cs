/*
 * Create, read, update, delete and paging contract for entities holding a TData under a
 * TIdentifier, with a string-keyed specialisation.
 */
namespace Dratavo.NetStandard.Abstractions.Entities
{
    using System.Collections.Generic;

    public interface IEntityCollection<out TEntity, TIdentifier, TData> where TEntity : IEntity<TIdentifier, TData>
    {
        TIdentifier Create(TData data);

        TData SingleOrDefault(TIdentifier identifier);

        void Update(TIdentifier identifier, TData data);

        bool Delete(TIdentifier identifier);

        /// <summary>
        /// EntityCollectionExtensions.All calls this with take int.MaxValue and skip 0 to request
        /// every entity.
        /// </summary>
        IEnumerable<TEntity> All(int take, int skip);
    }

    /// <summary>
    /// A collection of entities keyed by a string identifier.
    /// </summary>
    public interface IEntityCollection<TData> : IEntityCollection<IEntity<TData>, string, TData>
    {
    }
}
