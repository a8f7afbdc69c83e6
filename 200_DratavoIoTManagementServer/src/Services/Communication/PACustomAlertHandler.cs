using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Services.Communication
{
    /// <summary>
    /// Handlers get the database context to use along with the custom alert.
    /// </summary>
    public delegate void PACustomAlertHandler(ApplicationDbContext context, PACustomAlert paCustomAlert);
}
