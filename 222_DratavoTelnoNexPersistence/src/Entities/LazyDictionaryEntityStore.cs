/*
 * Build makes an empty store, passes it to the caller's delegate to register collections with
 * AddCollection, and returns it as IEntityStore. Each supplier is wrapped in a Lazy, so it runs
 * only on the first GetCollection for its types, and that call casts the stored object to the
 * requested TCollection.
 */
using Dratavo.NetStandard.Abstractions.Entities;
using System;
using System.Collections.Generic;

namespace Dratavo.NetStandard.Entities
{
    /// <summary>
    /// Entity store whose collections are created on their first lookup and then reused. A
    /// collection is found by its entity, identifier and data types, so it can be asked for through
    /// any collection interface it implements.
    /// </summary>
    internal sealed class LazyDictionaryEntityStore : IEntityStore, IEntityStoreBuilder
    {
        /// <summary>
        /// The key is the closed IEntityCollection&lt;TEntity, TIdentifier, TData&gt; type, not
        /// TCollection, so each entity, identifier and data triple holds at most one collection.
        /// </summary>
        private readonly Dictionary<Type, Lazy<object>> _collections = new Dictionary<Type, Lazy<object>>();

        /// <summary>
        /// Private so stores come only from Build, which registers the collections before returning
        /// the store.
        /// </summary>
        private LazyDictionaryEntityStore()
        {
        }

        public static IEntityStore Build(Action<IEntityStoreBuilder> build)
        {
            if (build == null)
            {
                throw new ArgumentNullException(nameof(build));
            }

            var store = new LazyDictionaryEntityStore();
            build(store);
            return store;
        }

        public IEntityStoreBuilder AddCollection<TCollection, TEntity, TIdentifier, TData>(Func<TCollection> collectionSupplier) where TCollection : IEntityCollection<TEntity, TIdentifier, TData> where TEntity : IEntity<TIdentifier, TData>
        {
            if (collectionSupplier == null)
            {
                throw new ArgumentNullException(nameof(collectionSupplier));
            }

            // Adding the same three types twice throws ArgumentException from Dictionary.Add.
            _collections.Add(typeof(IEntityCollection<TEntity, TIdentifier, TData>), new Lazy<object>(() => collectionSupplier()));
            return this;
        }

        public TCollection GetCollection<TCollection, TEntity, TIdentifier, TData>() where TCollection : IEntityCollection<TEntity, TIdentifier, TData> where TEntity : IEntity<TIdentifier, TData>
        {
            if (!_collections.TryGetValue(typeof(IEntityCollection<TEntity, TIdentifier, TData>), out var collection))
            {
                throw new KeyNotFoundException($"No collection of '{typeof(TData).Name}' entities was added to the store.");
            }

            // The cast throws InvalidCastException when the registered collection is not a
            // TCollection.
            return (TCollection)collection.Value;
        }
    }
}
