using System;
using System.Collections.Generic;
using Dratavo.HelpDesk.Framework.Messaging;

namespace Dratavo.HelpDesk.Framework.Caching
{
    /// <summary>
    /// Provides a base interface for a caching providers.
    /// </summary>
    /// <typeparam name="TKey">The type of keys.</typeparam>
    /// <typeparam name="TValue">The type of values.</typeparam>
    public interface ICacheProvider<TKey, TValue> : IDisposable
    {
        /// <summary>
        /// Gets the entire collection of entries from the cache.
        /// </summary>
        /// <returns>The collection of entries.</returns>
        IDictionary<TKey,TValue> GetItems();

        /// <summary>
        /// Removes the specified entity from the cache.
        /// </summary>
        /// <param name="key">The entity key.</param>
        /// <returns><c>True</c> if an item has been removed, <c>false</c> otherwise.</returns>
        bool Remove(TKey key);

        /// <summary>
        /// Gets an item from the cache, by the specified key.
        /// </summary>
        /// <param name="key">The entity key.</param>
        /// <param name="value">The entity value. Default in an entity is not found.</param>
        /// <returns><c>True</c> if found, <c>false</c> otherwise.</returns>
        bool TryGetValue(TKey key, out TValue value);

        /// <summary>
        /// Handles the data source changed event (if an item has been altered in the database).
        /// </summary>
        /// <param name="message">The message.</param>
        void HandleDataSourceChanged(IMessage message);

        /// <summary>
        /// Clears the cache.
        /// </summary>
        void Clear();
    }

    /// <summary>
    /// Describes cache access abstraction with additional configuration notification structures
    /// </summary>
    public interface IConfigurationCacheProvider : ICacheProvider<ConfigurationKey, object>
    {
        /// <summary>
        /// Gets the configuration with specified key.
        /// </summary>
        object this[ConfigurationKey index] { get; }

        /// <summary>
        /// Adds the specified key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="configuration">The configuration.</param>
        /// <param name="sendUpdates">
        /// If set to <c>true</c> the update message will be sent.
        /// Useful then the cache is loaded from the database and there is no need to send update.
        /// </param>
        void Add(ConfigurationKey key, object configuration, bool sendUpdates);
    }
}
