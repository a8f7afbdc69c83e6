/*
 * WCF contract that takes an installation's data and a certificate signing request string and
 * returns the signed result as a string.
 */
using System.ServiceModel;

namespace Dratavo.TelnoNex.DraveNia.CertificateSigningRequestService
{
    [ServiceContract(Namespace = "http://dratavo.net/service/mcactivation/abs")]
    public interface ICertificateSigningRequestService
    {
        [OperationContract]
        [FaultContract(typeof(ServerError))]
        string Sign(McInstallationData installationData, string certificateSigningRequest);
    }
}
