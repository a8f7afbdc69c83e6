using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Services.Communication
{
    /// <summary>
    /// Takes and processes incoming ApiRegistered messages.
    /// Sends notification messages to browser.
    /// </summary>
    public interface IApiRegisteredProcessorService : IDisposable
    {
        /// <summary>
        /// Starts processing of incoming ApiRegistered messages.
        /// </summary>
        void Run();

        /// <summary>
        /// Uses the supplied context, so the caller controls saving and the context's lifetime.
        /// </summary>
        Task ProcessApiRegisteredAsync(ApplicationDbContext context, ApiRegistered apiRegistered);
    }

    /// <summary>
    /// The handler shares the caller's database context rather than creating its own.
    /// </summary>
    public delegate Task ApiRegisteredAsyncHandler(ApplicationDbContext context, ApiRegistered apiRegistered);
}
