using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Cluster;

namespace Dratavo.Connect.ManagementServer.Client
{
    /// <summary>
    /// Thrown when the Management Server answers a client call with a status other than success.
    /// </summary>
    public class SwaggerException : Exception
    {
        /// <summary>
        /// StatusCode is the numeric HTTP status and Response the raw body, so callers can inspect
        /// the server's answer.
        /// </summary>
        public SwaggerException(string message, int statusCode, string response) : base(message)
        {
            StatusCode = statusCode;
            Response = response;
        }

        public int StatusCode { get; }

        public string Response { get; }
    }

    /// <summary>
    /// The calls of the Management Server REST API (routes of 165's controllers) that the installer makes; JSON bodies
    /// with Newtonsoft like the server.
    /// </summary>
    public abstract class ManagementServerClientBase
    {
        private readonly string baseUrl;
        /// <summary>
        /// Not disposed here; the caller owns the client and its lifetime.
        /// </summary>
        private readonly HttpClient httpClient;

        protected ManagementServerClientBase(string baseUrl, HttpClient httpClient)
        {
            // Trailing slashes are removed so that joining with "/" + route gives one slash. A
            // null base gives a relative URI, which needs HttpClient.BaseAddress.
            this.baseUrl = (baseUrl ?? string.Empty).TrimEnd('/');
            this.httpClient = httpClient;
        }

        protected async Task<string> SendAsync(HttpMethod method, string route, object body = null, CancellationToken cancellationToken = default)
        {
            // Routes must not begin with '/', or the URL gets a double slash.
            using var request = new HttpRequestMessage(method, baseUrl + "/" + route);
            // Without a body no content is sent, also for POST and PUT.
            if (body != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            }

            using var response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
            var content = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            // The body is read before the status check so the exception carries the server's
            // message. Any non-2xx status throws.
            if (!response.IsSuccessStatusCode)
            {
                throw new SwaggerException($"The HTTP status code of the response was not expected ({(int)response.StatusCode}).", (int)response.StatusCode, content);
            }

            return content;
        }

        protected async Task<T> SendAsync<T>(HttpMethod method, string route, object body = null, CancellationToken cancellationToken = default)
        {
            var content = await SendAsync(method, route, body, cancellationToken).ConfigureAwait(false);
            // An empty body gives default(T). For string results the body must be a JSON string
            // literal, not raw text.
            return JsonConvert.DeserializeObject<T>(content);
        }
    }

    public class ClusterManagementClient(string baseUrl, HttpClient httpClient) : ManagementServerClientBase(baseUrl, httpClient)
    {
        public Task AddManagementServiceInstanceAsync(AddManagementServiceInstanceView view) =>
            SendAsync(HttpMethod.Post, "api/cluster-management-services", view);

        /// <summary>
        /// The id goes into the path, so it is URL-encoded. This POST has no body.
        /// </summary>
        public Task SetPreferredManagementServiceFailoverInstanceAsync(string msComponentId) =>
            SendAsync(HttpMethod.Post, "api/cluster-management-services/" + WebUtility.UrlEncode(msComponentId));

        public Task<SqlServerConnectionUpdateResult> UpdateSqlServerConnectionInfoAsync(SqlServerConnectionUpdateInfo info) =>
            SendAsync<SqlServerConnectionUpdateResult>(HttpMethod.Put, "api/cluster-management-services/sql-server-connection", info);

        public Task RebootApiOfCurrentManagementServerAsync(RebootParameters parameters) =>
            SendAsync(HttpMethod.Put, "api/cluster-management-services/current/reboot-api", parameters);
    }

    public class ProtocolAdapterClient(string baseUrl, HttpClient httpClient) : ManagementServerClientBase(baseUrl, httpClient)
    {
        public Task<ProtocolAdapterView> GetProtocolAdapterAsync(int id) =>
            SendAsync<ProtocolAdapterView>(HttpMethod.Get, $"api/protocol-adapters/{id}");

        public Task<List<ProtocolAdapterView>> GetAllProtocolAdaptersAsync() =>
            SendAsync<List<ProtocolAdapterView>>(HttpMethod.Get, "api/protocol-adapters");

        public Task<ProtocolAdapterView> AddClusterMembersAsync(int id, IEnumerable<ClusterAddMemberView> members) =>
            SendAsync<ProtocolAdapterView>(HttpMethod.Post, $"api/protocol-adapters/clusters/{id}", members);

        public Task<string> GetClusterValidationInfoAsync(int id) =>
            SendAsync<string>(HttpMethod.Get, $"api/protocol-adapters/{id}/validationData");

        public Task<Dictionary<string, HashSet<string>>> GetUniversallyUnreachableProtocolInstanceAddressesForProtocolAdapterAsync(int id) =>
            SendAsync<Dictionary<string, HashSet<string>>>(HttpMethod.Get, $"api/protocol-adapters/{id}/instances/unreachable");

        public Task ExecuteProtocolAdapterActionAsync(ProtocolAdapterActionExecutionView execution) =>
            SendAsync(HttpMethod.Post, "api/protocol-adapters/action", execution);
    }

    public class SystemClient(string baseUrl, HttpClient httpClient) : ManagementServerClientBase(baseUrl, httpClient)
    {
        public Task<string> GetLoggingServiceAddressAsync() =>
            SendAsync<string>(HttpMethod.Get, "api/system/logging-service/address");
    }

    public class FailoverClient(string baseUrl, HttpClient httpClient) : ManagementServerClientBase(baseUrl, httpClient)
    {
        public Task<ConfigSystemView> GetSystemConfigurationAsync(CancellationToken cancellationToken) =>
            SendAsync<ConfigSystemView>(HttpMethod.Get, "api/failover/systemConfig", cancellationToken: cancellationToken);
    }

    public class LicenseClient(string baseUrl, HttpClient httpClient) : ManagementServerClientBase(baseUrl, httpClient)
    {
        public Task<ProductInformationView> GetProductInformationAsync(CancellationToken cancellationToken) =>
            SendAsync<ProductInformationView>(HttpMethod.Get, "api/license/product-information", cancellationToken: cancellationToken);
    }
}
