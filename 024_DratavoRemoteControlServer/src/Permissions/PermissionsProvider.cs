using System;
using System.Threading.Tasks;
using Dratavo.XSight.Framework.MobiControl;
using Dratavo.XSight.Framework.MobiControl.Client;
using Dratavo.XSight.Framework.MobiControl.Client.Models;
using Dratavo.XSight.Framework.Security.Clients;
using Dratavo.XSight.Framework.Session.Services;
using Dratavo.XSight.Framework.Security.Models;
using Dratavo.XSight.Framework.Client;
using Dratavo.XSight.Framework.Client.Connection;
using Dratavo.XSight.Framework.Core;
using System.Security.Claims;

namespace Dratavo.RemoteControl.Server.Permissions
{
    /// <summary>
    /// This class provides functionality of getting permissions for particular device of specific session.
    /// </summary>
    public class PermissionsProvider
    {
        readonly IMcPrivateService privateMcClient;
        readonly int connectionId;
        readonly ISessionService sessionService;
        readonly IMobiControlClientProvider mcClientProvider;
        readonly ITokenGenerator tokenGenerator;
        private static readonly Version version2024 = new Version("2024.0.0");

        public PermissionsProvider(IRestApiConfig config, ISessionService sessionService, IMobiControlClientProvider mcClientProvider, ITokenGenerator tokenGenerator, int connectionId)
        {
            // With no configuration the private client is built from defaults; otherwise the given
            // REST settings are used.
            privateMcClient = config == null ? PermissionsClientFactory.CreatePrivateSevice() : PermissionsClientFactory.CreatePrivateService(config);
            this.sessionService = sessionService;
            this.mcClientProvider = mcClientProvider;
            this.tokenGenerator = tokenGenerator;
            this.connectionId = connectionId;
        }

        /// <summary>
        /// The session id reaches only the private interface; the public path looks up permissions
        /// by device id alone.
        /// </summary>
        public async Task<RCPermissions> GetPermissions(string sessionId, string deviceId, string accessToken)
        {

            // A public client is fetched on every call, even when the private interface ends up
            // answering, because its server version decides which path is taken.
            var testPublicClient = await mcClientProvider.GetMcPublicServiceClient(connectionId, forEditorUsageOnly: false);
            var claimsIdentity = tokenGenerator.GetIdentityFromToken(accessToken, true);

            // An "RC" assumed-role identity gets a token scoped to this device, while any other
            // caller gets a portal token with no device. Either way the token has to be applied
            // before the version check below, because the public client reads permissions with it.
            if (claimsIdentity.HasClaim("AssumeRole", "RC"))
            {
                var agentToken = await sessionService.GetMobicontrolAccessTokenByConnectionId(claimsIdentity, connectionId, deviceId);
                testPublicClient.Connection.ApplyToken(agentToken); // token needed for GetPermissionsAsync
            }
            else
            {
                var portalToken = await sessionService.GetMobicontrolAccessTokenByConnectionId(claimsIdentity, connectionId, null);
                testPublicClient.Connection.ApplyToken(portalToken);
            }

            // The public interface serves permissions only from server version 2024.0.0 up, and
            // the "UseMCPrivateAPIForRC" switch forces the private interface even then; older
            // servers always use the private one.
            if (testPublicClient.McVersion >= version2024 && !FeatureToggles.IsEnabled("UseMCPrivateAPIForRC"))
            {
                return await testPublicClient.GetPermissionsAsync(deviceId);
            }
            return await privateMcClient.GetPermissions(sessionId, deviceId);
        }
    }

    /// <summary>
    /// This class provides exception type for RC permissions.
    /// </summary>
    public class RemoteControlPermissionException : Exception
    {
        /// <summary>
        /// Constructs an instance of the <see cref="RemoteControlPermissionException" />.
        /// </summary>
        public RemoteControlPermissionException() { }

        /// <summary>
        /// Constructs an instance of the <see cref="RemoteControlPermissionException" />.
        /// </summary>
        /// <param name="message">A user friendly message to describe the exception.</param>
        public RemoteControlPermissionException(string message) : base(message) { }

        /// <summary>
        /// Constructs an instance of the <see cref="RemoteControlPermissionException" />.
        /// </summary>
        /// <param name="message">A user friendly message to describe the exception.</param>
        /// <param name="exception">An exception thrown  while checking RC permissiion.</param>
        public RemoteControlPermissionException(string message, Exception exception) : base(message, exception)
        {

        }
    }
}
