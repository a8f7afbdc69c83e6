using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using log4net;

using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.MobiControl.Models;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Security.Models;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl
{
    /// <summary>
    /// Client of the management server's private endpoints, which answer within a web console session: the
    /// session applied with <see cref="ApplySessionId"/> goes with every request as the console's session cookie.
    /// The paths below are defaults; an end point of the same name in the configuration replaces one.
    /// </summary>
    public class McPrivateServiceClient : BasicConnection, IMcPrivateService
    {
        /// <summary>
        /// ApplySessionId sends the session as this name followed by "=" and the id.
        /// </summary>
        private const string SessionCookieName = "ASP.NET_SessionId";

        private static readonly ILog Log = LogManager.GetLogger(typeof(McPrivateServiceClient));

        private string _sessionId;

        public McPrivateServiceClient(IRestApiConfig config)
        {
            // RemoteControlPermissions takes the device id as {0}; the other paths have no
            // placeholders.
            var endpoints = new List<IEndPointConfig>
                            {
                                new EndPointConfigElement { Name = "SearchDevices", Path = "api/private/devices/search" },
                                new EndPointConfigElement { Name = "RemoteControl", Path = "api/private/remotecontrol" },
                                new EndPointConfigElement { Name = "RemoteControlPermissions", Path = "api/private/devices/{0}/remotecontrol/permissions" },
                                new EndPointConfigElement { Name = "LdapConnections", Path = "api/private/directories" },
                                new EndPointConfigElement { Name = "License", Path = "api/private/license" },
                                new EndPointConfigElement { Name = "Authorization", Path = "api/private/authorization" }
                            };
            var settings = new RestApiConfigModel() { Name = "MobiControl", BaseUri = "https://localhost/MobiControl", CertificatePath = string.Empty, CertificateSerialNumber = string.Empty, ApiEndPoints = endpoints, IsUntrustedCertificate = false, PortNumber = 443 };
            InitConnectionWithDefaults(config, settings);
            // Connection exists only after InitConnectionWithDefaults, so this must follow it. The
            // header then goes with every request.
            Connection.DefaultHeadersDictionary.Add("x-requested-with", new[] { "McPrivateServiceClient" });
        }

        public override bool IsLocalService => false;

        /// <summary>
        /// Null or empty removes the cookie; any other value replaces the previous one. Either way
        /// it applies to every later request of this connection, whoever sends it.
        /// </summary>
        public void ApplySessionId(string sessionIdStr)
        {
            _sessionId = sessionIdStr;
            if (string.IsNullOrEmpty(sessionIdStr))
            {
                Connection.DefaultHeadersDictionary.Remove("Cookie");
            }
            else
            {
                // For example, session abc sends the header Cookie with SessionCookieName=abc.
                Connection.DefaultHeadersDictionary["Cookie"] = new[] { SessionCookieName + "=" + sessionIdStr };
            }
        }

        public string GetSessionId()
        {
            return _sessionId;
        }

        public async Task<McPage<McSearchResultItem>> GetDevicesByName(McSearchDevicesRequest content)
        {
            Log.TraceBegin();
            var response = await Connection.HttpPostJsonAsync("SearchDevices", content);
            // Fails on a non-success status before the body is read as a page.
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<McPage<McSearchResultItem>>();
            Log.TraceEnd();
            return result;
        }

        public async Task<string> GetRemoteControlData(HttpContent content)
        {
            Log.TraceBegin();
            var response = await Connection.HttpPostAsync("RemoteControl", content);
            EnsureSuccessStatusCode(response);
            // The body is returned as raw text, unparsed.
            var result = await response.Content.ReadAsStringAsync();
            Log.TraceEnd();
            return result;
        }

        public async Task<McLdapConnectionRoot> GetLdapConnections()
        {
            Log.TraceBegin();
            var response = await Connection.HttpGetAsync("LdapConnections");
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<McLdapConnectionRoot>();
            Log.TraceEnd();
            return result;
        }

        public async Task<McLicenseInfo> GetLicenseInfo()
        {
            Log.TraceBegin();
            var response = await Connection.HttpGetAsync("License");
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<McLicenseInfo>();
            Log.TraceEnd();
            return result;
        }

        public async Task<McAuthorization> GetAuthorizationInfo()
        {
            Log.TraceBegin();
            var response = await Connection.HttpGetAsync("Authorization");
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<McAuthorization>();
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// The remote-control rights of the given session on the device.
        /// </summary>
        public async Task<RCPermissions> GetPermissions(string sessionId, string deviceId)
        {
            Log.TraceBegin();
            // The session is switched only when it differs, by ordinal compare, and stays applied
            // after the call.
            if (!string.Equals(sessionId, _sessionId, StringComparison.Ordinal))
            {
                ApplySessionId(sessionId);
            }

            // The device id is encoded here because BuildRequestUri inserts args into the path
            // unescaped.
            var response = await Connection.HttpGetAsync("RemoteControlPermissions", null, McPublicServiceClient.EncodeEndpointParameter(deviceId));
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<RCPermissionsResponse>();
            Log.TraceEnd();
            // Only the permissions part of the answer is returned.
            return result.RemoteControlPermissions;
        }
    }
}
