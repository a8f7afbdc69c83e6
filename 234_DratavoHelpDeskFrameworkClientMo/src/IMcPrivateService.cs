using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.MobiControl.Models;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl
{
    /// <summary>
    /// Private endpoints, together with a basic connection and a remote-control permission lookup.
    /// </summary>
    public interface IMcPrivateService: IBasicConnection, IPermissionsService
    {
        /// <summary>
        /// Obtains the device information for the device with the specified device name
        /// </summary>
        /// <param name="content">The search request holding the device name (e.g, 71fffb76-4e29-42e7-b88f-34b8b95a6c0a)</param>
        /// <returns></returns>
        Task<McPage<McSearchResultItem>> GetDevicesByName(McSearchDevicesRequest content);

        /// <summary>
        /// Sends the content as given and returns the response as raw text.
        /// </summary>
        Task<string> GetRemoteControlData(HttpContent content);

        Task<McLdapConnectionRoot> GetLdapConnections();

        Task<McLicenseInfo> GetLicenseInfo();

        Task<McAuthorization> GetAuthorizationInfo();

        /// <summary>
        /// Sets the session used by later calls; GetSessionId returns it.
        /// </summary>
        void ApplySessionId(string sessionIdStr);

        string GetSessionId();
    }
}
