using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Comm
{
    /// <summary>
    /// Allows for customized certificate validation
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="certificate">Certificate</param>
    /// <param name="chain">Chain</param>
    /// <param name="sslPolicyErrors">sslPolicyErrors</param>
    /// <returns>Valid</returns>
    public delegate bool RemoteCertificateCustomValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors);
}
