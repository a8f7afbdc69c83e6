/*
 * Calls three POST endpoints on a key-management service (export, import and regenerate), each
 * returning an RsaKeyResponseModel. The constructor names the endpoints and hands them to
 * InitConnectionWithDefaults with the caller's config. After that, each method refers to its
 * endpoint only by name. Every method follows the same sequence: post, fail on a non-success
 * status through EnsureSuccessStatusCode, then deserialize the body. None of the methods keeps
 * state between calls.
 */
using log4net;
using Newtonsoft.Json;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Client.Services;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Security.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Dratavo.HelpDesk.Service.Client
{
    public class KeysClient : BasicConnection, IKeysService
    {
        public KeysClient(IRestApiConfig config)
        {
            // The endpoint names "Export", "Import" and "RegenerateKeys" are the keys the methods
            // below pass to HttpPostAsync, so renaming one here breaks its method.
            var restConfig = new RestApiConfigModel
            {
                Name = "System",
                BaseUri = "https://localhost/sotixsight/system",
                PortNumber = 443,
                ApiEndPoints = new List<IEndPointConfig>()
                {
                    new EndPointConfigElement { Name = "Export", Path = "keys/export" },
                    new EndPointConfigElement { Name = "Import", Path = "keys/import" },
                    new EndPointConfigElement { Name = "RegenerateKeys", Path = "keys/regenerate" }
                },
                CertificatePath = string.Empty,
                CertificateSerialNumber = string.Empty,
                IsUntrustedCertificate = false
            };
            InitConnectionWithDefaults(config, restConfig);
        }
        public async Task<RsaKeyResponseModel> ExportKeysAsync(KeyExportModel keyExportModel)
        {
            Log.TraceBegin();
            // The export model is sent as a UTF-8 JSON body, so the server receives it in the
            // request content and not in the URL.
            var content = new StringContent(JsonConvert.SerializeObject(keyExportModel), Encoding.UTF8, "application/json");
            var response = await Connection.HttpPostAsync("Export", content: content);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<RsaKeyResponseModel>();

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Import posts no body and no parameters. The response model is the only data exchanged.
        /// </summary>
        public async Task<RsaKeyResponseModel> ImportKeysAsync()
        {
            Log.TraceBegin();

            var response = await Connection.HttpPostAsync("Import");
            EnsureSuccessStatusCode(response);

            var result = await response.Content.ReadAsAsync<RsaKeyResponseModel>();

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// The flag travels as a named parameter ("forceRegenerate") through the parms dictionary,
        /// not as a JSON body like export.
        /// </summary>
        public async Task<RsaKeyResponseModel> RegenerateKeysAsync(bool forceRegenerate)
        {
            Log.TraceBegin();

            var parameters = new Dictionary<string, object>()
            {
                { "forceRegenerate", forceRegenerate }
            };
            // The response is checked before it is read, so a failed status surfaces as an
            // exception instead of being deserialized into a response model.
            var response = await Connection.HttpPostAsync("RegenerateKeys", parms: parameters);
            EnsureSuccessStatusCode(response);

            var result = await response.Content.ReadAsAsync<RsaKeyResponseModel>();

            Log.TraceEnd();
            return result;
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(KeysClient));
    }
}
