namespace Dratavo.NetStandard.Entities
{
    using System.Collections.Generic;
    using Dratavo.NetStandard.Abstractions.Entities;

    /// <summary>
    /// Base of the stored entity collections; each storage decides how the five operations reach
    /// its data.
    /// </summary>
    public abstract class AbstractEntityCollection<TEntity, TIdentifier, TData> : IEntityCollection<TEntity, TIdentifier, TData> where TEntity : IEntity<TIdentifier, TData>
    {
        public abstract TIdentifier Create(TData data);

        public abstract TData SingleOrDefault(TIdentifier identifier);

        public abstract void Update(TIdentifier identifier, TData data);

        public abstract bool Delete(TIdentifier identifier);

        public abstract IEnumerable<TEntity> All(int take, int skip);
    }

    /// <summary>
    /// A collection keyed by string identifiers.
    /// </summary>
    public abstract class AbstractEntityCollection<TData> : AbstractEntityCollection<IEntity<TData>, string, TData>, IEntityCollection<TData>
    {
    }
}
