using System.Threading.Tasks;

namespace Dratavo.Connect.Common.RateLimiting
{
    /// <summary>
    /// Represents a container capable of being split normally during the processing by <see cref="RateLimitedBuffer{TContainer,TItem,TProcessingResult}"/>
    /// </summary>
    public interface IRateLimitedContainer<TItem, TProcessingResult>
    {
        /// <summary>
        /// Takes a slice of the specified size from the container.
        /// </summary>
        /// <param name="n">Size of the slice to take from the container.</param>
        /// <returns>Returns a slice of a max n. Or the max available if container contains less items.</returns>
        IRateLimitedContainer<TItem, TProcessingResult> Split(int n, out int sliceSize);

        /// <summary>
        /// Mandatory container size to improve performance.
        /// Avoids the buffer querying the contents of this container to determine its size.
        /// </summary>
        int Size { get; }

        /// <summary>
        /// Reports processing of this container to the end consumer of the container processing.
        /// Consumer is the processor delegate of <see cref="RateLimitedBuffer{TContainer,TItem,TProcessingResult}"/> class.
        /// </summary>
        /// <param name="result">A result of an action performed on a container or its slice.</param>
        /// <returns></returns>
        Task ReportProcessedAsync(MessageServiceProcessingResult<TProcessingResult> result);

        /// <summary>
        /// Returns true if container size is zero.
        /// </summary>
        public bool IsEmpty => Size == 0;
    }

    /// <summary>
    /// A result of <see cref="RateLimitedBuffer{TContainer,TItem,TProcessingResult}"/> processor.
    /// </summary>
    public class MessageServiceProcessingResult<TActionResult>
    {
        /// <summary>
        /// A concrete result of the action performed.
        /// </summary>
        public TActionResult ActionResult { get; init; }

        /// <summary>
        /// True, if processing of operation was successful.
        /// </summary>
        public bool Success { get; init; }

        /// <summary>
        /// A message with an error, if processing wasn't successful.
        /// </summary>
        public string ErrorMessage { get; init; }

        /// <summary>
        /// Permits for continuity of operations by returning true, if processing of a single slice of container or a whole container needs to continue, or false - if processing needs to stop.
        /// </summary>
        public bool ShouldContinue { get; init; }
    }
}
