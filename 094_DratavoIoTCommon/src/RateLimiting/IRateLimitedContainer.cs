/*
 * Describes a batch of items that can be split into slices, report its size, and receive
 * processing results. IsEmpty is derived from Size.
 */
using System.Threading.Tasks;

namespace Dratavo.IoT.Common.RateLimiting
{
    public interface IRateLimitedContainer<TItem, TProcessingResult>
    {
        public bool IsEmpty => Size == 0;

        IRateLimitedContainer<TItem, TProcessingResult> Split(int n, out int sliceSize);

        int Size { get; }

        Task ReportProcessedAsync(MessageServiceProcessingResult<TProcessingResult> result);
    }
}
