using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace Dratavo.Connect.Common.Certificate
{
    /* This is a special shim interface to allow for .net standard compatibility between .net core and .net framework. Please do not add any new dependency to this.
     */
    public interface ICertificateUtilitiesLite
    {
        /// <summary>
        /// The client is validated against a collection, so any of several roots can be accepted.
        /// </summary>
        bool ValidateClientCertificateWithRoot(X509Certificate2 clientCertificate, X509Certificate2Collection rootCertificate);
        /// <summary>
        /// Reports failure through its return value rather than throwing.
        /// </summary>
        Task<bool> TryCopyCertificateByteDataToFile(string directoryName, string fileNameCertificate, string fileNamePassword, Stream certificateDataStream, string certificatePasswordSecured);
        string GetThumbprintFromCertificateData(byte[] certificateData);
    }
}
