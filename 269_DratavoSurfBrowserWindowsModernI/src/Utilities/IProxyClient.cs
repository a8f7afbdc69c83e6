using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities
{
    public interface IProxyClient
    {
        /// <summary>
        /// Sets the proxy configuration for the system by enabling the proxy, 
        /// setting the proxy server address and port, and configuring bypass list.
        /// </summary>
        void SetProxyConfiguration();

        /// <summary>
        /// Ensures the proxy server's SSL certificate is installed in the Local Machine's 
        /// Trusted Root Certification Authorities store for SSL trust.
        /// </summary>
        void Initialize();

        byte[] GenerateSession(string key);
        bool IsProxySettingsEnabled();
    }
}
