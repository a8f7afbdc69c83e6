/*
 * XML reader quota limits for a channel factory binding; the defaults match WCF's standard reader
 * quota defaults.
 */
namespace Dratavo.WcfHelpers.Model
{
    public class ChannelFactoryReaderQuotas
    {
        public int MaxDepth { get; set; } = 32;

        public int MaxStringContentLength { get; set; } = 8192;
        
        public int MaxArrayLength { get; set; } = 16384;

        public int MaxBytesPerRead { get; set; } = 4096;

        public int MaxNameTableCharCount { get; set; } = 16384;
    }
}
