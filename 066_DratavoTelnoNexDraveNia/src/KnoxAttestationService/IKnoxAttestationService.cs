/*
 * Knox attestation contracts: a nonce, attestation bytes sent with their nonce, and a wrapped
 * attestation result.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Dratavo.TelnoNex.DraveNia.KnoxAttestationService
{
    [DataContract]
    public class KnoxAttestationResult
    {
        [DataMember]
        public AttestationResult Result { get; set; }
    }

    [DataContract]
    public class KnoxNonce
    {
        [DataMember]
        public string Nonce { get; set; }
    }

    [DataContract]
    public class AttestationData
    {
        [DataMember]
        public string Nonce { get; set; }

        [DataMember]
        public byte[] Data { get; set; }
    }
}
