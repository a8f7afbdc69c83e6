/*
 * Callback signature receiving the database context together with a PACustomAlert message from the
 * transaction engine namespace.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
    public delegate void PACustomAlertHandler(ApplicationDbContext context, PACustomAlert paCustomAlert);
}
