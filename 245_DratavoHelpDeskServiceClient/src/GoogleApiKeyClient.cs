/*
 * Fetches an API key model from a REST endpoint, using HTTP Basic credentials built from a
 * registration code and an installation id. The constructor builds a default config with one named
 * endpoint, "ApiKey", and passes it with the caller's config to InitConnectionWithDefaults.
 * GetKeyAsync writes its credentials into the connection's shared default headers rather than into
 * the single request, so a one-permit semaphore serializes calls. Without it, one call's header
 * could be replaced by another's before its request goes out.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Account;
using Dratavo.HelpDesk.Framework.Core;

namespace Dratavo.HelpDesk.Service.Client
{
    public class GoogleApiKeyClient : BasicConnection, IGoogleApiKeyService
    {
        public GoogleApiKeyClient(IRestApiConfig config)
        {
            var restConfig = new RestApiConfigModel()
            {
                Name = "GoogleApiKey",
                BaseUri = "https://localhost/sotiservice/",
                CertificatePath = string.Empty,
                CertificateSerialNumber = string.Empty,
                ApiEndPoints = new List<IEndPointConfig>()
                {
                    new EndPointConfigElement { Name = "ApiKey", Path = "GoogleApiKey/ApiKey" },
                },
                IsUntrustedCertificate = false,
                PortNumber = 443
            };
            InitConnectionWithDefaults(config, restConfig);
        }

        public async Task<GoogleApiKey> GetKeyAsync(string registrationCode, string installationId)
        {
            Log.TraceBegin();

            // Basic credentials take the form "code:id". For example, code "abc" and id "42"
            // become the UTF-8 bytes of "abc:42", which are then Base64-encoded.
            var bytes = Convert.ToBase64String(Encoding.UTF8.GetBytes(registrationCode+":"+installationId));
            // The lock is held across setting the header, sending the request and reading the
            // body. The finally block releases it even when EnsureSuccessStatusCode or
            // deserialization throws.
            await _headerLock.WaitAsync();
            try
            {
                Connection.DefaultHeadersDictionary["Authorization"] = new string[] { $"Basic {bytes}" };
                var response = await Connection.HttpGetAsync("ApiKey", args: null);

                EnsureSuccessStatusCode(response);

                var key = await response.Content.ReadAsAsync<GoogleApiKey>();

                Log.TraceEnd();
                return key;
            }
            finally
            {
                _headerLock.Release();
            }
        }

        /// <summary>
        /// The semaphore has one permit, so at most one GetKeyAsync call at a time touches the
        /// Authorization default header.
        /// </summary>
        private readonly SemaphoreSlim _headerLock = new SemaphoreSlim(1, 1);

        private static readonly ILog Log = LogManager.GetLogger(typeof(GoogleApiKeyClient));
    }
}
