using System.Runtime.Serialization;
using System.ServiceModel;

namespace Dratavo.TelnoNex.DraveNia.KnoxAttestationService
{
    [ServiceContract]
    public interface IKnoxAttestationService
    {
        /// <summary>
        /// A nonce is requested first, then the attestation data is sent to Attest.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        KnoxNonce GetNonce(McInstallationData installationData);

        /// <summary>
        /// The result is returned as data rather than a fault, unless a ServerError fault is
        /// raised.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        KnoxAttestationResult Attest(McInstallationData installationData, AttestationData attestationData);
    }

    /// <summary>
    /// The result of attestation.
    /// </summary>
    [DataContract]
    public enum AttestationResult
    {
        /// <summary>
        /// The result of attestation is positive.
        /// </summary>
        [EnumMember] Succeeded,

        /// <summary>
        /// An attestation error has occured.
        /// </summary>
        [EnumMember] Failed,

        /// <summary>
        /// An internal server error has occurred.
        /// </summary>
        [EnumMember] ServerErrorOccurred,
    }
}
