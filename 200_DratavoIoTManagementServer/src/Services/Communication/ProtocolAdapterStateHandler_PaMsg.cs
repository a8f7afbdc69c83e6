using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Services.Communication
{
    /// <summary>
    /// Handlers get the database context to use along with the adapter state.
    /// </summary>
    public delegate void ProtocolAdapterStateHandler_PaMsg(ApplicationDbContext context, ProtocolAdapterState paState);
}
