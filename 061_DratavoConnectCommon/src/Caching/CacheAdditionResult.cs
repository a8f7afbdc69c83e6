namespace Dratavo.IoT.NGCommon.Caching
{
    /// <summary>
    /// Whether an addition succeeded, plus the stored bytes.
    /// </summary>
    public class CacheAdditionResult
    {
        public bool Success { get; set; }
        public byte[] Value { get; set; }
    }
}
