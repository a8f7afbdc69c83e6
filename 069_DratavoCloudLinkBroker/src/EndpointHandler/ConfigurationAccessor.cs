/*
 * Rewrites three orchestration endpoint settings in the appsettings.json file that sits beside the
 * executing assembly, using endpoint paths read from the database. ValidateEndpoints asks the
 * database for the API endpoint paths. When some are returned, it combines each path with the
 * scheme, host and port of the configured authorization endpoint.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Dratavo.CloudLink.Broker.Abstractions;
using Dratavo.Data.SqlClient;
using Dratavo.TelnoNex.Persistence;
using Dratavo.TelnoNex.Persistence.CloudLink;
using Dratavo.NetStandard.Json;

namespace Dratavo.CloudLink.Broker.EndpointHandler
{
    public class ConfigurationAccessor
    {
        private readonly IDatabase _database;

        public ConfigurationAccessor(string connectionString)
        {
            _database= DatabaseFactory.CreateDatabase(connectionString);
        }

        public void ValidateEndpoints(OrchestrationConfiguration orchestrationConfiguration)
        {
            var mobiControlEndpoints = MobiControlVersionSpecificUrlHandler.ValidateMobiControlApiEndpointsForBrokerOrchestration(_database);
            // A null result leaves the file untouched.
            if (mobiControlEndpoints != null)
            {
                // AuthorizationEndpoint must be an absolute URI or this constructor throws. Its
                // own path is dropped; only the scheme, host and port are reused.
                var authUri = new System.Uri(orchestrationConfiguration.AuthorizationEndpoint);
                var scheme = authUri.Scheme;
                var host = authUri.Host;
                var port = authUri.Port;

                var appsettingPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "appsettings.json");
                JsonModificationUtils.ModifyJsonFile(appsettingPath, builder =>
                {
                    builder.UpdateValueWithPath(
                     new System.UriBuilder(scheme, host, port, mobiControlEndpoints.Where(x => x.Key == UrlTypes.Discovery).First().Value).Uri.ToString(),
                    $"{nameof(OrchestrationConfiguration)}:{nameof(OrchestrationConfiguration.DiscoveryEndpoint)}");
                });

                // The same composition is applied to the client certificate path and written under
                // ClientCertificatesEndpoint.
                JsonModificationUtils.ModifyJsonFile(appsettingPath, builder =>
                {
                    builder.UpdateValueWithPath(
                     new System.UriBuilder(scheme, host, port, mobiControlEndpoints.Where(x => x.Key == UrlTypes.ClientCertificate).First().Value).Uri.ToString(),
                    $"{nameof(OrchestrationConfiguration)}:{nameof(OrchestrationConfiguration.ClientCertificatesEndpoint)}");
                });

                JsonModificationUtils.ModifyJsonFile(appsettingPath, builder =>
                {
                    builder.UpdateValueWithPath(
                     new System.UriBuilder(scheme, host, port, mobiControlEndpoints.Where(x => x.Key == UrlTypes.Configuration).First().Value).Uri.ToString(),
                    $"{nameof(OrchestrationConfiguration)}:{nameof(OrchestrationConfiguration.ConfigurationEndpoint)}");
                });
            }
        }
    }
}
