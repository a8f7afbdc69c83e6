using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Services.Communication
{
    /// <summary>
    /// Handlers get the database context to use along with the registration message.
    /// </summary>
    public delegate void ApiRegisteredHandler(ApplicationDbContext context, ApiRegistered apiRegistered);
}
