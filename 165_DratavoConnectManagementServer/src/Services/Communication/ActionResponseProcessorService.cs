/*
 * Receives action responses from the communication service and routes each to the service that
 * owns that kind of action. Run subscribes ProcessActionResponseAsync as a listener, and Dispose
 * removes the same delegate, so responses reach this class only between those two calls. A
 * response with no protocol internal id is treated as addressed to the protocol adapter itself and
 * goes through the adapter path. Any other response goes through the protocol path. That path
 * handles certificate and network inventory actions and otherwise updates protocol state, then
 * notifies the user's browser when the action was started by a user.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.NetworkInventory;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Services.Rollback;
using Dratavo.Connect.ManagementServer.Services.Scopes.ScopedServiceProviders;
using Dratavo.Connect.TransactionEngine.Communication;

namespace Dratavo.Connect.ManagementServer.Services.Communication
{
    public class ActionResponseProcessorService : IActionResponseProcessorService, IDisposable
    {
        /// <summary>
        /// Serilog logger tagged with this class as its source context, shared by all instances.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()?.DeclaringType);

        #region Injected Services

        private IProtocolAdaptersService ProtocolAdaptersService { get; }

        private IBrowserNotificationService BrowserNotificationService { get; }

        private IProtocolAdapterStateProcessorService ProtocolAdapterStateProcessorService { get; }

        private IHealthCheckService HealthCheckService { get; }

        private ICertificateService CertificateService { get; }

        private INetworkInventoryService NetworkInventoryService { get; }

        private ICommunicationService CommunicationService { get; }

        private IProtocolAdapterBossManagementService ProtocolAdapterBossManagementService { get; }

        private IProtocolAdapterManagementMessageRollbackService ProtocolAdapterManagementMessageRollbackService { get; }

        private IProtocolAdapterRemoteUpdateService ProtocolAdapterRemoteUpdateService { get; }

        #endregion //Injected Services

        #region Lifetime

        public ActionResponseProcessorService(IProtocolAdaptersService protocolAdaptersService,
                                              IBrowserNotificationService browserNotificationService,
                                              ICommunicationService communicationService,
                                              IProtocolAdapterStateProcessorService protocolAdapterStateProcessorService,
                                              IHealthCheckService healthCheckService,
                                              ICertificateService certificateService,
                                              INetworkInventoryService networkInventoryService,
                                              IProtocolAdapterBossManagementService protocolAdapterBossManagementService,
                                              IProtocolAdapterManagementMessageRollbackService protocolAdapterManagementMessageRollbackService,
                                              IProtocolAdapterRemoteUpdateService protocolAdapterRemoteUpdateService)
        {
            ProtocolAdaptersService = protocolAdaptersService;
            BrowserNotificationService = browserNotificationService;
            ProtocolAdapterStateProcessorService = protocolAdapterStateProcessorService;
            HealthCheckService = healthCheckService;
            CertificateService = certificateService;
            NetworkInventoryService = networkInventoryService;
            ProtocolAdapterBossManagementService = protocolAdapterBossManagementService;
            ProtocolAdapterManagementMessageRollbackService = protocolAdapterManagementMessageRollbackService;
            CommunicationService = communicationService;
            ProtocolAdapterRemoteUpdateService = protocolAdapterRemoteUpdateService;
        }

        public void Run()
        {
            // The method group here must match the one passed in Dispose so that the same listener
            // can be removed later.
            CommunicationService.RegisterActionResponseEventAsyncListener(ProcessActionResponseAsync);
        }

        public void Dispose()
        {
            CommunicationService.UnRegisterActionResponseEventAsyncListener(ProcessActionResponseAsync);
        }

        #endregion

        #region IActionResponseProcessor Implementation

        public async Task ProcessActionResponseAsync(ApplicationDbContext context, ActionResponse actionResponse)
        {
            // A blank, empty or null protocol id selects the adapter-level path. For example, a
            // health check response carries no protocol id and is handled below as an adapter
            // message.
            if (string.IsNullOrWhiteSpace(actionResponse.ProtocolInternalId))
            {
                await ProcessProtocolAdapterActionResponseAsync(context, actionResponse).ConfigureAwait(false);
            }
            else
            {
                await ProcessProtocolActionResponseAsync(context, actionResponse).ConfigureAwait(false);
            }
        }

        #endregion

        #region Private Methods

        private async Task ProcessProtocolAdapterActionResponseAsync(ApplicationDbContext context, ActionResponse response)
        {
            // RequestId is cast to int for the log context; the same cast is used in the protocol
            // path.
            Log.WithContextParams(protocolId: response.ProtocolInternalId, transactionId: (int)response.RequestId)
               .Debug("Processing {ActionResponse}", response);

            var protocolAdapter = ProtocolAdaptersService.GetProtocolAdapterByInternalId(response.ProtocolAdapterInternalId);

            // Responses from adapters that the adapters service does not know are logged and
            // dropped before any action id is checked.
            if (protocolAdapter is null)
            {
                Log.WithContextParams(protocolId: response.ProtocolInternalId, transactionId: (int)response.RequestId)
                   .Warning("Unrecognized protocol adapter: {ResponseProtocolAdapterInternalId} ... ignoring message",
                            response.ProtocolAdapterInternalId);
                return;
            }

            // Action ids are compared with exact, case-sensitive string equality, and the first
            // match returns. Ids that match no branch are ignored without a log entry.
            if (response.ActionId.Equals("GetHealthState"))
            {
                // Only failed health checks update the stored health state here; a successful
                // response returns without a write.
                if (!response.Success)
                {
                    // Builds the optional suffix. A message of "timeout" gives ": timeout", which
                    // follows the error code description, while a blank message adds nothing.
                    var messageDescription = !string.IsNullOrWhiteSpace(response.Message)
                        ? $": {response.Message}"
                        : string.Empty;

                    HealthCheckService.UpdateProtocolAdapterHealthCheckState(context, new ProtocolAdapterHealthCheckState
                    {
                        RequestId = response.RequestId,
                        ProtocolAdapterInternalId = response.ProtocolAdapterInternalId,
                        HealthCheckStateResponse = $"{ErrorCodesHelper.GetDescription(response.ErrorCode)}{messageDescription}"
                    });
                }

                return;
            }

            if (response.ActionId.Equals("UpdatePAFromPortableInstaller"))
            {
                await ProtocolAdapterRemoteUpdateService.OnUpdateStartedConfirmationFromPaAsync(context, response);
                return;
            }

            if (response.ActionId.Equals("ChangeClusterSettings"))
            {
                // Only the success flag and the request id are passed on, together with the
                // adapter resolved above.
                await ProtocolAdapterBossManagementService.ProcessClusterRoleChangeResponseAsync(protocolAdapter, response.Success,
                                                                                                 response.RequestId)
                                                          .ConfigureAwait(false);
                return;
            }

            if (response.ActionId.Equals("ManagementMessageRollback"))
            {
                await ProtocolAdapterManagementMessageRollbackService.ProcessRollbackResponseAsync(response)
                                                                     .ConfigureAwait(false);
            }
        }

        private async Task ProcessProtocolActionResponseAsync(ApplicationDbContext context, ActionResponse response)
        {
            Log.WithContextParams(protocolId: response.ProtocolInternalId, transactionId: (int)response.RequestId)
               .Debug("Processing {ActionResponse}", response);

            if (response.ActionId.Equals("Register"))
            {
                // The raw message of a Register response is copied into the settings field before
                // any other step, so every later handler sees it filled in.
                response.RegisterAPISettingsJson = response.Message;
            }

            // Certificate actions go to the certificate service and return before the adapter,
            // protocol and instance lookups.
            if (response.ActionId.Equals("DeployCertificate")
                || response.ActionId.Equals("ActivateCertificate")
                || response.ActionId.Equals("CancelCertificateActivation"))
            {
                await CertificateService.UpdateProtocolAdapterCertificateActionStateAsync(context, response, response.ActionId)
                                        .ConfigureAwait(false);
                return;
            }

            var protocolAdapter = ProtocolAdaptersService.GetProtocolAdapterByInternalId(response.ProtocolAdapterInternalId);

            if (response.ActionId.Equals(NetworkInventoryConstants.SearchResult))
            {
                // Network inventory handlers receive the adapter's database Id rather than its
                // internal id.
                NetworkInventoryService.NetworkInventoryResponseReceivedHandler(response, protocolAdapter.Id);
                return;
            }

            if (response.ActionId.Equals("GetConnectNetworkInventory"))
            {
                NetworkInventoryService.NetworkInventoryPaConfirmationReceivedHandler(response, protocolAdapter.Id);
                return;
            }

            // The protocol and its instance are resolved only to supply names for the browser
            // notification below.
            var protocol = ProtocolAdaptersService.GetProtocolByInternalId(response.ProtocolInternalId);
            var protocolInstance = ProtocolAdaptersService.GetProtocolInstanceByAllInternalInfo(response.ProtocolInstanceAddress,
                                                                                                response.ProtocolAdapterInternalId,
                                                                                                response.ProtocolInternalId);

            // State processing runs for every protocol response that reaches this point, whether
            // or not a notification follows.
            await ProtocolAdapterStateProcessorService.ProcessProtocolActionResponseAsync(context, response).ConfigureAwait(false);

            // A notification is sent only for actions flagged as user actions that carry a user
            // id. The "is true" check also covers a null tracking info.
            if (response.ActionTrackingInfo?.ActionTrackingFlag.HasFlag(ActionTrackingFlag.UserAction) is true && response.ActionTrackingInfo?.UserId != null)
            {
                if (ProtocolAdapterMessageConstants.ShouldPreventLoggingForActionOrMessage(response.ActionId))
                {
                    // The message is cleared only after state processing has run, so only the
                    // notification sees the null message.
                    response.Message = null;
                }

                BrowserNotificationService.SendProtocolActionResponseNotification(response, protocolAdapter?.Id, protocolAdapter?.Name,
                                                                                  protocol?.Name, protocolInstance?.Name, response.ActionTrackingInfo.UserId);
            }
        }

        #endregion
    }
}
