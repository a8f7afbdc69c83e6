/*
 * Routable request data contract adding one serialized credential-hash string to the inherited Id
 * and nested-groups flag.
 */
namespace Dratavo.CloudLink.Abstractions.Abstractions.LegacyContracts.CertificateManagement.Requests
{
    using System.Runtime.Serialization;

    using Dratavo.CloudLink.Abstractions.LegacyContracts;

    [DataContract]
    public class TestConnectionServiceRequest: RoutableRequest
    {
        [DataMember]
        public string UserCertificateCredentialHash { get; set; }
    }
}
