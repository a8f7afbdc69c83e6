using System.Net;
using System.Security;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Services
{
    /// <summary>
    /// Generic credentials kept in the Windows credential store.
    /// </summary>
    internal interface ICredentialService
    {
        void AddCredential(string targetName, string userName, SecureString password);

        /// <summary>
        /// An empty credential when the target is not in the store.
        /// </summary>
        NetworkCredential GetCredential(string targetName);
    }
}
