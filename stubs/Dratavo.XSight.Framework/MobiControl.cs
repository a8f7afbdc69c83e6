// Stand-in for the XSight MobiControl REST clients (Dratavo.XSight.Framework.MobiControl.*), the session service
// contract and the REST connection they share, not in this tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using Dratavo.XSight.Framework.Client.Connection;
using Dratavo.XSight.Framework.MobiControl.Client;
using Dratavo.XSight.Framework.MobiControl.Client.Models;
using Dratavo.XSight.Framework.Security.Models;

namespace Dratavo.XSight.Framework.MobiControl.Client.Models
{
    /// <summary>
    /// Remote-control rights of a user on a device, as the management server reports them.
    /// </summary>
    [Flags]
    public enum RCPermissions : long
    {
        None = 0,
        RemoteControl = 1 << 0,
        View = 1 << 1,
        ViewScreen = View,
        FileSupport = 1 << 2,
        Processes = 1 << 3,
        Packages = 1 << 4,
        Registry = 1 << 5,
        Windows = 1 << 6,
        Properties = 1 << 7,
        RemoteWipe = 1 << 8,
        JavaDownload = 1 << 9,
    }

    public static class RCPermissionsExtensions
    {
        /// <summary>True only when every bit of <paramref name="param"/> is set.</summary>
        public static bool HasPermission(this RCPermissions permissions, RCPermissions param)
        {
            return (permissions & param) == param;
        }
    }
}

namespace Dratavo.XSight.Framework.Client.Connection
{
    public interface IRestApiConnection
    {
        void ApplyToken(string token, string scheme = "Bearer");
    }

    /// <summary>
    /// HTTP connection to one REST service, with the headers every request carries.
    /// </summary>
    public class RestApiConnection : IRestApiConnection
    {
        public RestApiConnection(string baseUri)
        {
            Client = new HttpClient { BaseAddress = new Uri(baseUri.TrimEnd('/') + "/") };
        }

        public HttpClient Client { get; }

        public void ApplyToken(string token, string scheme = "Bearer")
        {
            Client.DefaultRequestHeaders.Authorization = string.IsNullOrEmpty(token) ? null : new AuthenticationHeaderValue(scheme, token);
        }

        public async Task<T> GetJsonAsync<T>(string path, IEnumerable<KeyValuePair<string, string>> headers = null)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, path);
            foreach (var header in headers ?? Enumerable.Empty<KeyValuePair<string, string>>())
            {
                request.Headers.Add(header.Key, header.Value);
            }
            using var response = await Client.SendAsync(request).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonSerializer.Deserialize<T>(body);
        }
    }
}

namespace Dratavo.XSight.Framework.MobiControl.Client
{
    /// <summary>Body of the permission end points.</summary>
    public class RCPermissionsResponse
    {
        public RCPermissions RemoteControlPermissions { get; set; }
    }

    public interface IMcPublicService
    {
        IRestApiConnection Connection { get; }

        Version McVersion { get; }

        Task<RCPermissions> GetPermissionsAsync(string deviceId);
    }

    /// <summary>
    /// Public REST API of the management server, called with the user's bearer token.
    /// </summary>
    public class McPublicServiceClient : IMcPublicService
    {
        private readonly RestApiConnection connection;

        public McPublicServiceClient(IRestApiConfig config)
        {
            connection = new RestApiConnection(config.BaseUri);
            McVersion = Version.TryParse(config.Version, out var version) ? version : new Version(0, 0);
        }

        public IRestApiConnection Connection => connection;

        public Version McVersion { get; }

        public async Task<RCPermissions> GetPermissionsAsync(string deviceId)
        {
            var result = await connection.GetJsonAsync<RCPermissionsResponse>($"api/devices/{Uri.EscapeDataString(deviceId)}/remotecontrol/permissions").ConfigureAwait(false);
            return result.RemoteControlPermissions;
        }
    }

    public interface IMcPrivateService
    {
        Task<RCPermissions> GetPermissions(string sessionId, string deviceId);
    }

    /// <summary>
    /// Private REST API of the management server, which answers within a console session: the session id goes
    /// with each request as the console's session cookie.
    /// </summary>
    public class McPrivateServiceClient : IMcPrivateService
    {
        private const string SessionCookieName = "ASP.NET_SessionId";
        private readonly RestApiConnection connection;
        private readonly Func<bool> isEnabled;

        public McPrivateServiceClient(IRestApiConfig config, Func<bool> isEnabled)
        {
            connection = new RestApiConnection(config.BaseUri);
            connection.Client.DefaultRequestHeaders.Add("x-requested-with", "McPrivateServiceClient");
            this.isEnabled = isEnabled;
        }

        public async Task<RCPermissions> GetPermissions(string sessionId, string deviceId)
        {
            if (!isEnabled())
            {
                return RCPermissions.None;
            }
            var headers = string.IsNullOrEmpty(sessionId) ? null : new[] { new KeyValuePair<string, string>("Cookie", SessionCookieName + "=" + sessionId) };
            var result = await connection.GetJsonAsync<RCPermissionsResponse>($"api/private/devices/{Uri.EscapeDataString(deviceId)}/remotecontrol/permissions", headers).ConfigureAwait(false);
            return result.RemoteControlPermissions;
        }
    }
}

namespace Dratavo.XSight.Framework.MobiControl
{
    public interface IMobiControlClientProvider
    {
        Task<IMcPublicService> GetMcPublicServiceClient(int connectionId, bool forEditorUsageOnly);
    }

    /// <summary>
    /// Public clients of the management servers, one configuration per connection id.
    /// </summary>
    public class MobiControlClientProvider : IMobiControlClientProvider
    {
        private readonly Func<int, IRestApiConfig> configs;

        public MobiControlClientProvider(Func<int, IRestApiConfig> configs)
        {
            this.configs = configs;
        }

        public Task<IMcPublicService> GetMcPublicServiceClient(int connectionId, bool forEditorUsageOnly)
        {
            var config = configs(connectionId) ?? throw new InvalidOperationException($"No management server for connection {connectionId}");
            return Task.FromResult<IMcPublicService>(new McPublicServiceClient(config));
        }
    }
}

namespace Dratavo.XSight.Framework.Session.Services
{
    public interface ISessionService
    {
        Task<string> GetMobicontrolAccessTokenByConnectionId(ClaimsIdentity identity, int connectionId, string deviceId);
    }

    /// <summary>
    /// The management-server token of a signed-in user travels in the user's identity, per connection
    /// ("McAccessToken:{connectionId}", or "McAccessToken" for every connection).
    /// </summary>
    public class SessionService : ISessionService
    {
        public Task<string> GetMobicontrolAccessTokenByConnectionId(ClaimsIdentity identity, int connectionId, string deviceId)
        {
            var claim = identity.FindFirst("McAccessToken:" + connectionId) ?? identity.FindFirst("McAccessToken");
            return Task.FromResult(claim?.Value);
        }
    }
}
