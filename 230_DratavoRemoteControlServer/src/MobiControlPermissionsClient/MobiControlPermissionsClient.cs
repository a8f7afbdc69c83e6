/*
 * Asks a remote device management service for a device's remote control permissions. The
 * constructor fixes the endpoint and cookie domain from the shared server configuration, so
 * ServerConfigurationProvider.Initialize must run before construction to take effect. Each
 * GetPermissions call sends the caller's session value as a cookie with a JSON POST and returns
 * the permissions from the reply.
 */
using System;
using System.Net;
using System.ServiceModel;
using Dratavo.RemoteControl.Logging;
using Dratavo.RemoteControl.Server.Core;
using Dratavo.RemoteControl.Server.MobiControlPermissionsClient.Contracts;
using Dratavo.RemoteControl.Server.MobiControlPermissionsClient.Utilities;

namespace Dratavo.RemoteControl.Server.MobiControlPermissionsClient
{
    /// <summary>
    /// Provides access to MobiControl services.
    /// </summary>
    public class MobiControlPermissionsClient : IPermissionsClient
    {
        private const string SessionIdHeader = "MCSessionId";
        private const string ServiceOperation = "GetRemoteControlPermissions";
        private readonly HttpClient _httpClient;
        private readonly Cookie _cookie = new Cookie();

        public MobiControlPermissionsClient()
        {
            _cookie.Name = SessionIdHeader;
            ServerConfiguration mobiControlConfiguration = ServerConfigurationProvider.GetInstance().Configuration;
            var baseUrl = new Uri(mobiControlConfiguration.DeviceManagementUrl);
            _cookie.Domain = baseUrl.DnsSafeHost;
            _httpClient = new HttpClient(baseUrl, RequestFormat.Json);
            Logger.Info("Permission URL: {0}", baseUrl);
        }

        /// <summary>
        /// Gets remote control permissions.
        /// </summary>
        /// <param name="authenticationPattern">Authentication pattern.</param>
        /// <param name="deviceId">Device id.</param>
        /// <returns>Remote control permissions.</returns>
        public RemoteControlPermissions GetPermissions(string authenticationPattern, string deviceId)
        {
            // The same cookie object is reused across calls; each call overwrites its value before
            // adding it to the client's container.
            _cookie.Value = authenticationPattern;
            _httpClient.AddCookie(_cookie);

            var request = new RemoteControlPermissionsRequest {DeviceId = deviceId};
            // With string as the error type, a failed reply's body may be read as a JSON string;
            // HasError is true for any non-success status.
            var response = _httpClient.ExecuteRequest<RemoteControlPermissionsResponse, string>(ServiceOperation, request);

            if (response.HasError)
            {
                throw new FaultException("There was a problem accessing MobiControl RemoteControl permissions service. " + response.ServerErrorText);
            }

            return response.Result.RemoteControlPermissions;
        }
    }
}
