using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.IoT.ManagementServer.Services.Actions;
using Dratavo.IoT.ManagementServer.Services.Actions.Global;
using Dratavo.IoT.ManagementServer.Utilities;
using Dratavo.IoT.ProtocolDefinitions.Models.Actions;

namespace Dratavo.IoT.ManagementServer.Services.Certificate
{
    using Action = Dratavo.IoT.ProtocolDefinitions.Models.Actions.Action;

    /// <summary>
    /// Builds and dispatches certificate-related device actions. Init must run first, because
    /// dispatching relies on the device and global action firing services passed there.
    /// </summary>
    public interface ICertificateActionFiringService
    {
        void Init(IDeviceActionFiringService deviceActionFiringService, IGlobalActionFiringService globalActionFiringService);

        /// <summary>
        /// The optional thumbprint and actionName parameters default to null, so they can be
        /// omitted when not needed.
        /// </summary>
        Task<bool> TriggerCertificateDeployActionAsync(ApplicationDbContext context, Action action,
            IEnumerable<IDevice> devices,
            ActionResultCallback callback, int? ruleId, bool collectData, int? userId, string thumbprint = null,
            string actionName = null);

        /// <summary>
        /// Overload that picks the certificate by category rather than by an explicit action. A
        /// null category is allowed by the signature.
        /// </summary>
        Task<bool> TriggerCertificateDeployActionAsync(ApplicationDbContext context, CertificateCategory? certificateCategory,
            IEnumerable<IDevice> devices,
            ActionResultCallback callback, int? ruleId, bool collectData, int? userId, string thumbprint = null,
            string actionName = null);

        /// <summary>
        /// The dictionary key is an int, and each matching template produces deployment actions for
        /// the single given device.
        /// </summary>
        Task<List<CertificateDeploymentActions>> CreateCertificateDeploymentActionAsync(IDevice device,
            Dictionary<int, CertificateDeployTemplate>
                certificateDeployList);

        /// <summary>
        /// When deploy is false, certificates are only generated. userId defaults to null for calls
        /// with no initiating user.
        /// </summary>
        Task<bool> InvokeGenerateAndDeploymentCertificateAsync(ApplicationDbContext context,
            IEnumerable<IDevice> devices, Action action,
            ActionResultCallback callback, int? ruleId, bool collectData, bool deploy, int? userId = null);


        /// <summary>
        /// Returns null when no certificate could be produced for the device and template pair.
        /// </summary>
        Task<GeneratedCertificate?> GenerateCertificateAsync(ApplicationDbContext context, int deviceId,
            int certTemplateId, int? userId);


        /// <summary>
        /// The return value reports whether the push action was dispatched, not whether the devices
        /// applied it.
        /// </summary>
        Task<bool> TriggerPushFileStoreRootCertificateActionAsync(ApplicationDbContext context,
            IEnumerable<IDevice> devices,
            ActionResultCallback callback, int? ruleId, bool collectData, int? userId);

        /// <summary>
        /// Dispatches a "Push DRATAVO Connect Root Certificate" action to the given device list.
        /// </summary>
        /// <param name="context">Database context used by the deployment pipeline.</param>
        /// <param name="devices">Target devices to push the DRATAVO Connect root certificate to.</param>
        /// <param name="callback">Callback invoked with action results once complete.</param>
        /// <param name="ruleId">Optional rule id the action was triggered from.</param>
        /// <param name="collectData">When <c>true</c>, the response includes collected diagnostic data.</param>
        /// <param name="userId">Optional id of the user initiating the action.</param>
        /// <returns><c>true</c> if the action was successfully constructed and broadcast; otherwise <c>false</c>.</returns>
        Task<bool> TriggerPushDratavoConnectRootCertificateActionAsync(ApplicationDbContext context,
            IEnumerable<IDevice> devices,
            ActionResultCallback callback, int? ruleId, bool collectData, int? userId);

        /// <summary>
        /// Dispatches a "Deploy Root Certificate" action to the given device list.
        /// </summary>
        /// <param name="context">Database context used by the deployment pipeline.</param>
        /// <param name="devices">Target devices to deploy the root certificate to.</param>
        /// <param name="callback">Callback invoked with action results once complete.</param>
        /// <param name="ruleId">Optional rule id the action was triggered from.</param>
        /// <param name="collectData">When <c>true</c>, the response includes collected diagnostic data.</param>
        /// <param name="userId">Optional id of the user initiating the action.</param>
        /// <returns><c>true</c> if the action was successfully constructed and broadcast; otherwise <c>false</c>.</returns>
        Task<bool> TriggerRootCertificateDeployActionAsync(ApplicationDbContext context,
            IEnumerable<IDevice> devices,
            ActionResultCallback callback, int? ruleId, bool collectData, int? userId);

        /// <summary>
        /// Renews the listed certificates and optionally deploys them. shouldThrow chooses between
        /// raising errors and returning only the certificates that succeeded.
        /// </summary>
        Task<IEnumerable<GeneratedCertificate>> InvokeRenewAndDeployCertificatesAsync(ApplicationDbContext context,
            IEnumerable<int> certIds,
            bool deploy, int? userId, bool shouldThrow);
    }
}
