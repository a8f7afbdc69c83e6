using System.Threading.Tasks;

namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    /// <summary>
    /// Outcome of IContainersQueue.PreProcess.
    /// </summary>
    public interface IPreProcessingResult
    {
        /// <summary>
        /// When false, EnqueueAsync should not be relied on to queue the request.
        /// </summary>
        bool CanBeProcessed { get; }

        IContainersQueue ParentQueue { get; }

        Task EnqueueAsync();

        // needed for debugger despite it does not look like needed for code coverage
        string ToString();
    }
}
