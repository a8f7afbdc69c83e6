/*
 * Callback signature receiving the database context together with a ProtocolAdapterState message
 * from the transaction engine namespace.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
    public delegate void ProtocolAdapterStateHandler_PaMsg(ApplicationDbContext context, ProtocolAdapterState paState);
}
