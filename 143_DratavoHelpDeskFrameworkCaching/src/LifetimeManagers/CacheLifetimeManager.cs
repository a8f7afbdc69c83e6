namespace Dratavo.HelpDesk.Framework.SelfHost.LifetimeManagers
{
    using System;
    using global::Unity.Lifetime;

    /// <summary>
    /// Keeps the resolved object in a cache storage, so the container builds it again once the storage has let it
    /// expire.
    /// </summary>
    public class CacheLifetimeManager : LifetimeManager, IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives each manager its own key, so registrations sharing one
        /// storage never see each other's object.
        /// </summary>
        private readonly string _key = typeof(CacheLifetimeManager).FullName + "." + Guid.NewGuid().ToString("N");

        public CacheLifetimeManager(ICacheStorage cacheStorage)
        {
            CacheStorage = cacheStorage ?? throw new ArgumentNullException(nameof(cacheStorage));
        }

        public ICacheStorage CacheStorage { get; private set; }

        public override object GetValue(ILifetimeContainer container = null)
        {
            // A null from storage, whether expired or never stored, becomes NoValue, which makes
            // the container build the object again.
            return CacheStorage.GetObject(_key) ?? NoValue;
        }

        public override void SetValue(object newValue, ILifetimeContainer container = null)
        {
            CacheStorage.StoreObject(_key, newValue);
        }

        public override void RemoveValue(ILifetimeContainer container = null)
        {
            CacheStorage.RemoveObject(_key);
        }

        public void Dispose()
        {
            // Only the cache entry is dropped; the cached object itself is not disposed here.
            RemoveValue();
        }

        protected override LifetimeManager OnCreateLifetimeManager()
        {
            // The new manager shares the storage but gets a fresh key.
            return new CacheLifetimeManager(CacheStorage);
        }
    }
}
