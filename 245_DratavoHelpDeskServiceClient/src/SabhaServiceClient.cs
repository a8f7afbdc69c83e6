/*
 * Reads two configuration documents from the "Sabha" service: the general config and the
 * connection config. The constructor registers the named endpoints "Config" and "Connection" and
 * passes them with the caller's config to InitConnectionWithDefaults. Each getter issues a GET by
 * endpoint name, throws on a non-success status, and deserializes the body into its own contract
 * type. The class holds no per-call state.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using log4net;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Sabha;

namespace Dratavo.HelpDesk.Service.Client
{
    public class SabhaServiceClient : BasicConnection, ISabhaService
    {
        public SabhaServiceClient(IRestApiConfig config)
        {
            // The endpoint paths are relative, so they resolve under whatever base URI
            // InitConnectionWithDefaults settles on.
            var restConfig = new RestApiConfigModel()
            {
                Name = "Sabha",
                BaseUri = "https://localhost/sotixsight/sabha/",
                CertificatePath = string.Empty,
                CertificateSerialNumber = string.Empty,
                ApiEndPoints = new List<IEndPointConfig>()
                {
                    new EndPointConfigElement { Name = "Connection", Path = "connection" },
                    new EndPointConfigElement { Name = "Config", Path = "config" },
                },
                IsUntrustedCertificate = false,
                PortNumber = 443
            };
            InitConnectionWithDefaults(config, restConfig);
        }
        /// <summary>
        /// The "Config" endpoint returns a SabhaConfig. A non-success status throws from
        /// EnsureSuccessStatusCode before the body is read.
        /// </summary>
        public async Task<SabhaConfig> GetConfigAsync()
        {
            Log.TraceBegin();

            var response = await Connection.HttpGetAsync("Config");
            EnsureSuccessStatusCode(response);
            var config = await response.Content.ReadAsAsync<SabhaConfig>();

            Log.TraceEnd();
            return config;
        }

        /// <summary>
        /// Mirrors GetConfigAsync, but reads the "Connection" endpoint into a
        /// SabhaConnectionConfig.
        /// </summary>
        public async Task<SabhaConnectionConfig> GetConnectionAsync()
        {
            Log.TraceBegin();

            var response = await Connection.HttpGetAsync("Connection");
            EnsureSuccessStatusCode(response);
            var connection = await response.Content.ReadAsAsync<SabhaConnectionConfig>();

            Log.TraceEnd();
            return connection;
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(SabhaServiceClient));
    }
}
