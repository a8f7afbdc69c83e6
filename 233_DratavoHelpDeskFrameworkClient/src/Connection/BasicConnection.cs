namespace Dratavo.HelpDesk.Framework.Client.Connection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using log4net;
    using Dratavo.HelpDesk.Framework.Client.Models;
    using Dratavo.HelpDesk.Framework.Common;
    using Dratavo.HelpDesk.Framework.Core;
    using Dratavo.HelpDesk.Framework.Security.Clients;
    using Dratavo.HelpDesk.Framework.Security.Models;

    /// <summary>
    /// Base of the service clients: holds the connection built from the configuration and the client's own defaults.
    /// </summary>
    public class BasicConnection : IBasicConnection, IDisposable
    {
        private const string HealthCheckEndPoint = "HealthCheck";

        private const string ReplaceUserEndPoint = "ReplaceUser";

        private const string PurgeTicketEndPoint = "PurgeTicket";

        private static readonly ILog Log = LogManager.GetLogger(typeof(BasicConnection));

        /// <summary>
        /// A connection to the configured API, whose health check is at "health" unless the configuration names
        /// another path.
        /// </summary>
        public BasicConnection(IRestApiConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            InitConnectionWithDefaults(config, new RestApiConfigModel
            {
                Name = config.Name,
                BaseUri = config.BaseUri,
                ApiEndPoints = new List<IEndPointConfig> { new EndPointConfigElement { Name = HealthCheckEndPoint, Path = "health" } }
            });
        }

        protected BasicConnection()
        {
        }

        public IRestApiConnection Connection { get; private set; }

        public virtual bool IsLocalService => true;

        /// <summary>
        /// Asks the service for its health; a failed request gives a Down result with the reason.
        /// </summary>
        public virtual async Task<HealthCheckResult> HealthCheck(params string[] parameters)
        {
            Log.TraceBegin();
            var parms = new Dictionary<string, object>();
            if (parameters != null && parameters.Length > 0)
            {
                AddParam(parms, "types", string.Join(",", parameters));
            }

            HealthCheckResult result;
            try
            {
                using (var response = await Connection.HttpGetAsync(HealthCheckEndPoint, parms))
                {
                    result = response.IsSuccessStatusCode
                        ? await response.Content.ReadAsAsync<HealthCheckResult>()
                        : new HealthCheckResult { Name = Connection.RestApiConfig.Name, Status = HealthStatus.Down, Message = string.Format("{0} answered {1} ({2})", response.RequestMessage.RequestUri, (int)response.StatusCode, response.StatusCode) };
                }
            }
            catch (HttpRequestException exception)
            {
                Log.Error("Health check of " + Connection.RestApiConfig.Name + " failed", exception);
                result = new HealthCheckResult { Name = Connection.RestApiConfig.Name, Status = HealthStatus.Down, Message = exception.GetBaseException().Message };
            }

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Asks the service to replace the user; a failed request throws <see cref="Security.RestRequestException"/>.
        /// </summary>
        public virtual async Task<ResultModel> ReplaceUser(int fromUserId, int toUserId)
        {
            using (var response = await Connection.HttpPostAsync(ReplaceUserEndPoint, null, null, fromUserId.ToString(), toUserId.ToString()))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<ResultModel>();
            }
        }

        /// <summary>
        /// Asks the service to purge the ticket; a failed request throws <see cref="Security.RestRequestException"/>.
        /// </summary>
        public virtual async Task<ResultModel> PurgeTicket(string ticketId)
        {
            using (var response = await Connection.HttpPostAsync(PurgeTicketEndPoint, null, null, Uri.EscapeDataString(ticketId)))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<ResultModel>();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Connects with the configuration, taking from the defaults what it leaves unset: the address (with its
        /// port) when the configuration has none, the certificate settings, and every default end point the
        /// configuration does not name.
        /// </summary>
        protected void InitConnectionWithDefaults(IRestApiConfig config, IRestApiConfig defaults)
        {
            if (defaults == null)
            {
                throw new ArgumentNullException(nameof(defaults));
            }

            var useConfiguredAddress = config != null && !string.IsNullOrWhiteSpace(config.BaseUri);
            var configuredEndPoints = (config?.ApiEndPoints ?? Enumerable.Empty<IEndPointConfig>()).ToList();
            var settings = new RestApiConfigModel
            {
                Name = string.IsNullOrEmpty(config?.Name) ? defaults.Name : config.Name,
                BaseUri = useConfiguredAddress ? config.BaseUri : defaults.BaseUri,
                PortNumber = useConfiguredAddress ? config.PortNumber : defaults.PortNumber,
                CertificatePath = string.IsNullOrEmpty(config?.CertificatePath) ? defaults.CertificatePath : config.CertificatePath,
                CertificateSerialNumber = string.IsNullOrEmpty(config?.CertificateSerialNumber) ? defaults.CertificateSerialNumber : config.CertificateSerialNumber,
                IsUntrustedCertificate = config != null ? config.IsUntrustedCertificate : defaults.IsUntrustedCertificate,
                ApiEndPoints = (defaults.ApiEndPoints ?? Enumerable.Empty<IEndPointConfig>()).Concat(PrivacyEndPoints)
                    .Where(endPoint => !configuredEndPoints.Any(configured => string.Equals(configured.Name, endPoint.Name, StringComparison.OrdinalIgnoreCase)))
                    .Concat(configuredEndPoints)
                    .ToList()
            };

            Connection = new RestApiConnection(settings);
        }

        /// <summary>
        /// The privacy routes every HelpDesk service answers.
        /// </summary>
        private static IEnumerable<IEndPointConfig> PrivacyEndPoints => new List<IEndPointConfig>
        {
            new EndPointConfigElement { Name = ReplaceUserEndPoint, Path = "replaceUser/{0}/{1}" },
            new EndPointConfigElement { Name = PurgeTicketEndPoint, Path = "purgeticket/{0}" }
        };

        /// <summary>
        /// Adds the parameter unless its value is null.
        /// </summary>
        protected static void AddParam(IDictionary<string, object> parms, string name, object value)
        {
            if (value != null)
            {
                parms[name] = value;
            }
        }

        /// <summary>
        /// Throws <see cref="Security.RestRequestException"/> for a failed response.
        /// </summary>
        protected void EnsureSuccessStatusCode(HttpResponseMessage response)
        {
            response.EnsureRestSuccessStatusCode();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Connection?.Dispose();
            }
        }
    }
}
