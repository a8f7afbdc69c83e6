/*
 * Declares a disposable processor, started with Run, for protocol adapter state updates, protocol
 * action responses, and API registrations that produce a ProtocolInstance, with a separate step to
 * finalize that instance's creation. It also builds the validation data and initialization
 * messages for a protocol adapter, the latter optionally tied to a cluster protocol adapter id. It
 * can send file store information to the connected adapters.
 */
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.TransactionEngine.Communication;
using System.Text.Json.Nodes;

namespace Dratavo.IoT.ManagementServer.Services.Communication
{
    public interface IProtocolAdapterStateProcessorService : IDisposable
    {
        void Run();
        Task ProcessProtocolActionResponseAsync(ApplicationDbContext context, ActionResponse actionResponse);
        Task ProcessProtocolAdapterStateUpdateAsync(ApplicationDbContext context, ProtocolAdapterState state);
        Task<ProtocolInstance> ProcessApiRegisteredAsync(ApplicationDbContext context, ApiRegistered apiRegistered, ProtocolAdapter protocolAdapter, ProtocolDefinition protocol);
        Task<ProtocolInstance> FinalizeCreationOfProtocolInstanceAsync(ApplicationDbContext context, ApiRegistered apiRegistered, ProtocolAdapter protocolAdapter, ProtocolDefinition protocol);
        List<JsonObject> GetProtocolAdapterValidationData(ApplicationDbContext context, ProtocolAdapter protocolAdapter);
        Task CreateAndSendProtocolAdapterInitializationMessagesAsync(ApplicationDbContext context, ProtocolAdapter protocolAdapter, int? clusterProtocolAdapterId);
        Task SendFileStoreInfoToAllConnectedPasAsync();
    }
}
