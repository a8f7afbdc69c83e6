/*
 * Writes audit log entries when a global certificate generation or deployment action finishes for
 * a device. SubscribeForResultsIfRequired decides from the action id and the presence of a user id
 * whether results need handling. If they do, it wraps the callback with a result handler for the
 * given ids and stores the renew flag and user id in the callback's request context. When a result
 * arrives, the handler reads that bag back and takes the device certificate result. It then writes
 * one audit entry per certificate id for generation, deployment or both. Exceptions are logged
 * rather than thrown.
 */
using Serilog;
using Dratavo.Connect.ManagementServer.Cache;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ManagementServer.Services.Actions.ActionTracking;
using Dratavo.Connect.ManagementServer.Services.Actions.Global;

namespace Dratavo.Connect.ManagementServer.Services.AuditLogging
{
    public class CertificateGenerationAndDeploymentAuditLoggingHelper
    {
        private IGlobalActionService globalActionService;
        private IAuditLoggingService auditLoggingService;
        private ICacheManagerDevice cacheManagerDevice;

        public CertificateGenerationAndDeploymentAuditLoggingHelper(IGlobalActionService globalActionService, IAuditLoggingService auditLoggingService, ICacheManagerDevice cacheManagerDevice)
        {
            this.globalActionService = globalActionService;
            this.auditLoggingService = auditLoggingService;
            this.cacheManagerDevice = cacheManagerDevice;
        }

        /// <summary>
        /// Returns the given callback unchanged when no handling is needed and otherwise returns
        /// the newly subscribed callback, so callers must use the returned value.
        /// </summary>
        public ActionResultCallback SubscribeForResultsIfRequired(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, bool renewCase, int? userId, ActionResultCallback callback, IEnumerable<int> ids)
        {
            var check = CheckHandlingRequired(action, renewCase, userId);
            if (!check.HandlingRequired)
            {
                return callback;
            }

            callback = ActionResultCallback.Subscribe(callback, ids, ActionResultCallbackHandlerAsync);
            // The bag carries the renew flag from CheckResult, not the raw renewCase argument, so
            // deploy-only actions are always recorded as non-renew.
            callback.RequestContext.Add(new ActionAuditLoggingRequestBagItem(check.RenewCase, userId));
            return callback;
        }

        private async Task ActionResultCallbackHandlerAsync(IActionResultCallbackInfo callback, ActionResultContext resultContext)
        {
            ProcessCallbackResults(callback, resultContext);
        }

        private void ProcessCallbackResults(IActionResultCallbackInfo callback, ActionResultContext resultContext)
        {
            TryWriteAuditLogging(callback, resultContext);
        }

        /// <summary>
        /// Only global actions with a known user are handled. Example with renewCase true:
        /// Global_DeployCertificate gives (true, false), Global_GenerateCertificate or
        /// Global_GenerateAndDeployCertificate gives (true, true), and any other id gives (false,
        /// false).
        /// </summary>
        private CheckResult CheckHandlingRequired(Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action action, bool renewCase, int? userId)
        {
            if (!globalActionService.IsGlobalAction(action))
            {
                return new CheckResult(false, false);
            }

            if (userId == null)
            {
                return new CheckResult(false, false);
            }

            switch (action.Id)
            {
                case "Global_DeployCertificate":
                    return new CheckResult(true, false);
                case "Global_GenerateCertificate":
                case "Global_GenerateAndDeployCertificate":
                    return new CheckResult(true, renewCase);
            }

            return new CheckResult(false, false);
        }

        /// <summary>
        /// Nothing is written unless three conditions hold: the result succeeded, the request
        /// context holds the audit bag, and the results hold a DeviceCertificateResultItem. If any
        /// is missing, the method returns silently.
        /// </summary>
        private void TryWriteAuditLogging(IActionResultCallbackInfo callback, ActionResultContext resultContext)
        {
            try
            {
                if (!resultContext.Success)
                {
                    return;
                }

                if (!callback.RequestContext.TryGet<ActionAuditLoggingRequestBagItem>(out var bag))
                {
                    return;
                }

                if (!resultContext.Results.TryGet<DeviceCertificateResultItem>(out var deviceResult))
                {
                    return;
                }

                // A result final for both generation and deployment produces two entries per
                // certificate id, one of each kind.
                if (deviceResult.GenerationFinalResult || deviceResult.DeploymentFinalResult)
                {
                    int deviceId = resultContext.AssociatedId;
                    var certificateIds = deviceResult.Result.CertificateIds;
                    var certificateTemplateId = deviceResult.Result.CertTemplateId;
                    var certificateAuthorityId = deviceResult.Result.CaTemplateId;
                    // Falls back to the numeric device id as text when the cache has no such
                    // device or the device has no name.
                    string deviceName = cacheManagerDevice.GetDeviceById(deviceId)?.Name ?? deviceId.ToString();

                    if (deviceResult.GenerationFinalResult)
                    {
                        if (certificateIds == null)
                        {
                            Log.Error("Failed to write audit log about certificate generation, certificate Id is not specified");
                        }
                        else
                        {
                            foreach (var certificateId in certificateIds)
                            {
                                auditLoggingService.DevicesGenerateCertificate(
                                    deviceId,
                                    deviceName,
                                    certificateId,
                                    certificateTemplateId,
                                    certificateAuthorityId,
                                    bag.RenewUseCase,
                                    bag.UserId);
                            }
                        }
                    }

                    if (deviceResult.DeploymentFinalResult)
                    {
                        if (certificateIds == null)
                        {
                            Log.Error("Failed to write audit log about certificate deployment, certificate Id is not specified");
                        }
                        else
                        {
                            foreach (var certificateId in certificateIds)
                            {
                                auditLoggingService.DeviceDeployCertificate(
                                    deviceId,
                                    deviceName,
                                    certificateId,
                                    certificateTemplateId,
                                    certificateAuthorityId,
                                    bag.UserId);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from lookups or audit writes are caught here, so an audit failure
                // does not propagate into the result handling.
                Log.Error(e, "Failed to write audit logging for device id: {deviceId}", resultContext.AssociatedId);
            }
        }

        /// <summary>
        /// HandlingRequired decides whether to subscribe, and RenewCase is the value stored in the
        /// audit bag.
        /// </summary>
        private record struct CheckResult(bool HandlingRequired, bool RenewCase);
    }
}
