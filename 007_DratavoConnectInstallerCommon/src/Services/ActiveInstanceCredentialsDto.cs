/*
 * Plain data holder for an instance's base URL, user and client credentials and a root
 * certificate; it has no logic or validation of its own.
 */
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.Installer.Common.Services
{
    public class ActiveInstanceCredentialsDto
    {
        public string BaseUrl { get; set; }

        public string UserName { get; set; }

        public string UserPassword { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public X509Certificate2 RootCertificate { get; set; }
    }
}
