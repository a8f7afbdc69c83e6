/*
 * Declares remote updates of protocol adapters. It checks whether an update or installer is
 * available, starts an update, handles the adapter's confirmation that the update started, and
 * tracks status per adapter and version. It can also mark stalled updates as failed and read the
 * management server's own version.
 */
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Definitions;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using System.Net.Mime;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
	public interface IProtocolAdapterRemoteUpdateService
	{
		void Initialize();

		/// <summary>
		/// The two flags are separate because an update may be available while no installer is.
		/// </summary>
		Task<(bool isUpdateAvailable, bool isInstallerAvailable)> CheckVersionUpdateOptionsAsync(ApplicationDbContext context, DataStructures.SystemComponentEntities.ProtocolAdapter pa);

		Task StartRemoteUpdateAsync(ApplicationDbContext context, DataStructures.SystemComponentEntities.ProtocolAdapter pa);
        /// <summary>
        /// Returns the version being distributed together with the file name.
        /// </summary>
        Task<(ProductVersion distributedVersion, string fileName)> TryExecuteUserInitiatedActionAsync(DataStructures.SystemComponentEntities.ProtocolAdapter pa);

        Task OnUpdateStartedConfirmationFromPaAsync(ApplicationDbContext context, ActionResponse actionResponse);
        /// <summary>
        /// Status is keyed by adapter id and version. OnPaVersionInformationReceived updates it
        /// when an adapter reports its version.
        /// </summary>
        ProtocolAdapterUpdateStatus GetUpdateStatus(int protocolAdapterId, string version);

        /// <summary>
        /// Synchronous and without arguments, so it acts on every update the service holds as
        /// stalled.
        /// </summary>
        void SetStalledProcessedToFailed();
		ProtocolAdapterUpdateStatus OnPaVersionInformationReceived(int protocolAdapterId, string paVersion);
        ProductVersion GetCurrentMsVersion(ApplicationDbContext context);
    }
}
