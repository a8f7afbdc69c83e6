using Dratavo.NetStandard.Abstractions.Entities;
using System;

namespace Dratavo.NetStandard.Entities
{
    /// <summary>
    /// An identifier with data that is produced on first read and then kept.
    /// </summary>
    internal class Entity<TIdentifier, TData> : IEntity<TIdentifier, TData>
    {
        private readonly Lazy<TData> _data;

        public Entity(TIdentifier identifier, Func<TData> dataSupplier)
        {
            Identifier = identifier;
            _data = new Lazy<TData>(dataSupplier ?? throw new ArgumentNullException(nameof(dataSupplier)));
        }

        public TIdentifier Identifier { get; }

        public TData Data => _data.Value;
    }

    /// <summary>
    /// An entity keyed by a string identifier.
    /// </summary>
    internal sealed class Entity<TData> : Entity<string, TData>, IEntity<TData>
    {
        public Entity(string identifier, Func<TData> dataSupplier)
            : base(identifier, dataSupplier)
        {
        }
    }
}
