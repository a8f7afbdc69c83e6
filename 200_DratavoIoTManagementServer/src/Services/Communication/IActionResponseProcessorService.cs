using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Services.Communication
{
    /// <summary>
    /// Takes and processes incoming ActionResponse messages.
    /// Sends notification messages to browser.
    /// </summary>
    public interface IActionResponseProcessorService : IDisposable
    {
        /// <summary>
        /// Starts the processing loop. Call it once before messages arrive.
        /// </summary>
        void Run();
        /// <summary>
        /// Process the Action response
        /// </summary>
        Task ProcessActionResponseAsync(ApplicationDbContext context, ActionResponse actionResponse);
    }

    /// <summary>
    /// Handlers receive the caller's database context, so their changes belong to the caller's unit
    /// of work.
    /// </summary>
    public delegate Task ActionResponseAsyncHandler(ApplicationDbContext context, ActionResponse actionResponse) ;
}
