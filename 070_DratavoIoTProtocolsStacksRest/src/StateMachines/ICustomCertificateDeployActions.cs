using System.Text.Json.Nodes;
using System.Threading.Tasks;

using Dratavo.IoT.Protocols.Stacks.Base.Communication;
using Dratavo.IoT.Protocols.Stacks.Base.RestCustomStateMachines;
using Dratavo.IoT.Protocols.Stacks.Rest.Certificates.CustomCertificateDeployModels;

namespace Dratavo.IoT.Protocols.Stacks.Rest.StateMachines
{
    /// <summary>
    /// Step implementations the orchestrator calls. Each returns the command to apply next and the
    /// operation id of the request it sent, which the next alert must carry.
    /// </summary>
    public interface ICustomCertificateDeployActions
    {
        // Step 1
        /// <summary>
        /// Queries device to fetch all certificates available
        /// Receives List of certificates and trigger DeleteExistingIfFull
        /// </summary>
        Task<(EpsonCertificateCommand Next, string NewOperationId)> FetchCurrentListAsync(PendingCertificateDeployInfo info, JsonNode? input);


        // Step 2
        /// <summary>
        /// Deletes existing certificates if the List is full
        /// Triggers UploadNew
        /// </summary>
        Task<(EpsonCertificateCommand Next, string NewOperationId)> DeleteExistingIfFullAsync(PendingCertificateDeployInfo info, JsonNode? input);


        // Step 3
        /// <summary>
        /// Uploads new certificate to be deployed
        /// Triggers either ApplySucceeded or ApplyFailed to next step
        /// </summary>
        Task<(EpsonCertificateCommand Next, string NewOperationId)> UploadNewAsync(PendingCertificateDeployInfo info, JsonNode? input);

        /// <summary>
        /// Registers a connection the actions use to reach devices; Primary by default.
        /// </summary>
        void AddConnection(IConnection connection, ConnectionType type = ConnectionType.Primary);
    }
}
