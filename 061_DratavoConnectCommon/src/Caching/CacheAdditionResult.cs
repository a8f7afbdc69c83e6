namespace Dratavo.Connect.Common.Caching
{
    /// <summary>
    /// Whether an addition succeeded, plus the stored data.
    /// </summary>
    public class CacheAdditionResult<TMeta>
    {
        public bool Success { get; set; }
        public CachedData<TMeta> CachedData { get; set; }
    }
}
