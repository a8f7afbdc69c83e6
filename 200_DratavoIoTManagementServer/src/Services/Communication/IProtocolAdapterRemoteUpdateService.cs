/*
 * Declares the remote update flow for protocol adapters: checking whether an adapter's version
 * needs changing, starting the update, and running a user-initiated action that yields a downgrade
 * version and URL. It also records the adapter's start confirmation and reported version. Status
 * is looked up by protocol adapter id and version, and stalled processes can be marked failed.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.TransactionEngine.Communication;

namespace Dratavo.IoT.ManagementServer.Services.Communication
{
    public interface IProtocolAdapterRemoteUpdateService
    {
        void Initialize();
        Task<(bool versionNeedsChanged, bool hasInformationPayload)> CheckVersionUpdateOptionsAsync(ApplicationDbContext context, ProtocolAdapter pa);
        Task StartRemoteUpdateAsync(ApplicationDbContext context, ProtocolAdapter pa);
        Task<(ProductVersion downgradeVersion, string url)> TryExecuteUserInitiatedActionAsync(ProtocolAdapter pa);
        Task OnUpdateStartedConfirmationFromPaAsync(ApplicationDbContext context, ActionResponse actionResponse);
        ProtocolAdapterUpdateStatus GetUpdateStatus(int protocolAdapterId, string version);
        void SetStalledProcessedToFailed();
        ProtocolAdapterUpdateStatus OnPaVersionInformationReceived(int protocolAdapterId, string paVersion);
        ProductVersion GetCurrentMsVersion(ApplicationDbContext context);
    }
}
