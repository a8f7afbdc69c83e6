namespace Dratavo.HelpDesk.Framework.SelfHost.LifetimeManagers
{
    using System;

    /// <summary>
    /// the cache storege interface
    /// </summary>
    public interface ICacheStorage : IDisposable
    {
        /// <summary>
        /// Gets the object.
        /// </summary>
        /// <param name="key">the key for the object if already present in the cache storage</param>
        /// <returns>the object corresponding to the key</returns>
        object GetObject(string key);

        /// <summary>
        /// Stores the object.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        void StoreObject(string key, object value);

        /// <summary>
        /// Removes the object.
        /// </summary>
        /// <param name="key">The key.</param>
        void RemoveObject(string key);
    }
}
