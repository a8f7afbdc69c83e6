namespace Dratavo.HelpDesk.Framework.SelfHost.LifetimeManagers
{
    using System;
    using System.Runtime.Caching;

    /// <summary>
    /// Cache storage in memory: an object stays for the expiration time after it is stored or, with sliding
    /// expiration, after it was last read.
    /// </summary>
    public class MemoryCacheStorage : ICacheStorage
    {
        private readonly MemoryCache _cache = new MemoryCache(typeof(MemoryCacheStorage).FullName + "." + Guid.NewGuid().ToString("N"));

        public MemoryCacheStorage(TimeSpan expiration, bool slidingExpiration)
        {
            Expiration = expiration;
            SlidingExpiration = slidingExpiration;
        }

        public TimeSpan Expiration { get; private set; }

        public bool SlidingExpiration { get; private set; }

        public object GetObject(string key)
        {
            return _cache.Get(key);
        }

        /// <summary>
        /// Storing null removes the object.
        /// </summary>
        public void StoreObject(string key, object value)
        {
            if (value == null)
            {
                RemoveObject(key);
                return;
            }

            var policy = SlidingExpiration
                ? new CacheItemPolicy { SlidingExpiration = Expiration }
                : new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.UtcNow.Add(Expiration) };
            _cache.Set(key, value, policy);
        }

        public void RemoveObject(string key)
        {
            _cache.Remove(key);
        }

        public void Dispose()
        {
            _cache.Dispose();
        }
    }
}
