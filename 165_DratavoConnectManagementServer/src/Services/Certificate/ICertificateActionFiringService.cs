/*
 * Contract for starting certificate-related device actions: deploying certificates, generating
 * them with an optional deployment step, generating one certificate directly, and pushing root
 * certificates. The trigger methods share one shape: the caller's context, the target devices, an
 * ActionResultCallback for results, a nullable rule id, a collectData flag and a nullable user id,
 * returning a bool. Init receives the IDeviceActionFiringService the service works with.
 */
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.CertificateEntities;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.Services.Actions;
using Dratavo.Connect.ProtocolDefinitions.Models.Actions;
using Action = Dratavo.Connect.ProtocolDefinitions.Models.Actions.Action;

namespace Dratavo.Connect.ManagementServer.Services.Certificate
{
    public interface ICertificateActionFiringService
    {
        void Init(IDeviceActionFiringService deviceActionFiringService);

        /// <summary>
        /// The two overloads choose what to deploy either by a protocol Action or by a nullable
        /// CertificateCategory; both accept an optional thumbprint.
        /// </summary>
        Task<bool> TriggerCertificateDeployActionAsync(ApplicationDbContext context, Action action, IEnumerable<IDevice> devices, ActionResultCallback callback, int? ruleId, bool collectData, int? userId, string? thumbprint = null);

        Task<bool> TriggerCertificateDeployActionAsync(ApplicationDbContext context, CertificateCategory? certificateCategory, IEnumerable<IDevice> devices, ActionResultCallback callback, int? ruleId, bool collectData, int? userId, string? thumbprint = null);

        /// <summary>
        /// Devices come before the action in this method, unlike the trigger methods, and a deploy
        /// flag sits next to collectData; userId is optional.
        /// </summary>
        Task<bool> InvokeGenerateAndDeploymentCertificateAsync(ApplicationDbContext context, IEnumerable<IDevice> devices, Action action, ActionResultCallback callback, int? ruleId, bool collectData, bool deploy, int? userId = null);

        /// <summary>
        /// Generates for one device from a certificate template id; the nullable result means
        /// callers must handle getting no certificate.
        /// </summary>
        Task<GeneratedCertificate?> GenerateCertificateAsync(ApplicationDbContext context, int deviceId, int certTemplateId, int? userId);

        Task<bool> TriggerPushFileStoreRootCertificateActionAsync(ApplicationDbContext context, IEnumerable<IDevice> devices, ActionResultCallback callback, int? ruleId, bool collectData, int? userId);

        Task<bool> TriggerPushDratavoConnectRootCertificateActionAsync(ApplicationDbContext context, IEnumerable<IDevice> devices, ActionResultCallback callback, int? ruleId, bool collectData, int? userId);

        Task<bool> TriggerRootCertificateDeployActionAsync(ApplicationDbContext context, IEnumerable<IDevice> devices, ActionResultCallback callback, int? ruleId, bool collectData, int? userId);
    }
}
