/*
 * Serves two service interfaces, support requests and support queues, over one connection to the
 * "Support" service. Endpoint paths use placeholders: {0} and {1} are filled in order from the
 * args array each method passes. For example, AssignToUserAsync sends supportId then the assignee
 * id to "{0}/assign/{1}". Every method sends its request by endpoint name and calls
 * EnsureSuccessStatusCode before reading any body. Methods returning Task only check the status.
 * Requests differ by verb on shared paths: "Support" takes GET for search and POST for submit,
 * while "Queues" takes GET to read and PUT to update.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Client.Services;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Search;
using Dratavo.HelpDesk.Service.Contracts.Support;

namespace Dratavo.HelpDesk.Service.Client
{
    public class SupportServiceClient : BasicConnection, ISupportRequestService, ISupportQueueService
    {
        public SupportServiceClient(IRestApiConfig config)
        {
            // The "Support" path is empty, so it targets the base URI itself. "SupportId" maps to
            // "{0}", meaning the request id alone.
            var restConfig = new RestApiConfigModel()
            {
                Name = "Support",
                BaseUri = "https://localhost/sotixsight/support/",
                CertificatePath = string.Empty,
                CertificateSerialNumber = string.Empty,
                ApiEndPoints = new List<IEndPointConfig>()
                {
                    new EndPointConfigElement { Name = "Support", Path = string.Empty },
                    new EndPointConfigElement { Name = "SupportId", Path = "{0}" },
                    new EndPointConfigElement { Name = "AcceptSupport", Path = "{0}/accept" },
                    new EndPointConfigElement { Name = "AssignSupport", Path = "{0}/assign/{1}" },
                    new EndPointConfigElement { Name = "CancelSupport", Path = "{0}/cancel" },
                    new EndPointConfigElement { Name = "ResolveSupport", Path = "{0}/resolve" },
                    new EndPointConfigElement { Name = "Config", Path = "config" },
                    new EndPointConfigElement { Name = "Queues", Path = "config/queues" },
                    new EndPointConfigElement { Name = "ActiveQueues", Path = "config/queues/active" },
                },
                IsUntrustedCertificate = false,
                PortNumber = 443
            };
            InitConnectionWithDefaults(config, restConfig);
        }

        /// <summary>
        /// Accepting a request is a PUT to "{id}/accept". The server's updated request model is
        /// returned.
        /// </summary>
        public async Task<SupportRequestModel> AcceptAsync(Guid id)
        {
            Log.TraceBegin();

            var response = await Connection.HttpPutAsync("AcceptSupport", args: new[] { id.ToString() });
            EnsureSuccessStatusCode(response);
            var support = await response.Content.ReadAsAsync<SupportRequestModel>();

            Log.TraceEnd();
            return support;
        }

        /// <summary>
        /// The args order must match the placeholders: supportId fills {0} and assignToUserId fills
        /// {1}. Swapping them would assign the wrong request to the wrong user. No response body is
        /// read.
        /// </summary>
        public async Task AssignToUserAsync(Guid supportId, Guid assignToUserId)
        {
            Log.TraceBegin();
            // Assignment is a PUT request according to http://stackoverflow.com/questions/630453/put-vs-post-in-rest
            var response = await Connection.HttpPutAsync("AssignSupport", args: new[] { supportId.ToString(), assignToUserId.ToString() });
            EnsureSuccessStatusCode(response);

            Log.TraceEnd();
        }

        /// <summary>
        /// DELETE on the bare "{id}" path, the same path GetAsync reads with GET.
        /// </summary>
        public async Task DeleteAsync(Guid id)
        {
            Log.TraceBegin();

            var response = await Connection.HttpDeleteAsync("SupportId", args: new[] { id.ToString() });
            EnsureSuccessStatusCode(response);

            Log.TraceEnd();
        }

        /// <summary>
        /// The "config/queues/active" endpoint returns a collection, unlike GetByGroupAsync, which
        /// reads a single queue model.
        /// </summary>
        public async Task<IEnumerable<SupportQueueModel>> GetActiveQueuesAsync()
        {
            Log.TraceBegin();

            var response = await Connection.HttpGetAsync("ActiveQueues");

            EnsureSuccessStatusCode(response);

            var result = await response.Content.ReadAsAsync<IEnumerable<SupportQueueModel>>();

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Reads "config/queues" as one SupportQueueModel. UpdateQueueAsync writes to this same
        /// path with PUT.
        /// </summary>
        public async Task<SupportQueueModel> GetByGroupAsync()
        {
            Log.TraceBegin();

            var response = await Connection.HttpGetAsync("Queues");

            EnsureSuccessStatusCode(response);

            var result = await response.Content.ReadAsAsync<SupportQueueModel>();

            Log.TraceEnd();
            return result;
        }

        public async Task<SupportRequestModel> GetAsync(Guid id)
        {
            Log.TraceBegin();

            var response = await Connection.HttpGetAsync("SupportId", args: new[] { id.ToString() });

            EnsureSuccessStatusCode(response);

            var support = await response.Content.ReadAsAsync<SupportRequestModel>();

            Log.TraceEnd();
            return support;
        }

        /// <summary>
        /// The submit model is POSTed as a UTF-8 JSON body to the base path. The server's created
        /// request model is returned.
        /// </summary>
        public async Task<SupportRequestModel> SubmitAsync(SubmitSupportRequestModel submitModel)
        {
            Log.TraceBegin();

            var content = new StringContent(JsonConvert.SerializeObject(submitModel), Encoding.UTF8, "application/json");
            var response = await Connection.HttpPostAsync("Support", content: content);
            EnsureSuccessStatusCode(response);
            var request = await response.Content.ReadAsAsync<SupportRequestModel>();

            Log.TraceEnd();
            return request;
        }

        /// <summary>
        /// The update model goes as a JSON body in a PUT to "config/queues", and the stored queue
        /// comes back.
        /// </summary>
        public async Task<SupportQueueModel> UpdateQueueAsync(UpdateSupportQueueModel queue)
        {
            Log.TraceBegin();
            var content = new StringContent(JsonConvert.SerializeObject(queue), Encoding.UTF8, "application/json");
            var response = await Connection.HttpPutAsync("Queues", content: content);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<SupportQueueModel>();

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Reads the service-level "config" endpoint into a SupportServiceConfig.
        /// </summary>
        public async Task<SupportServiceConfig> GetConfigAsync()
        {
            Log.TraceBegin();

            var response = await Connection.HttpGetAsync("Config");
            EnsureSuccessStatusCode(response);
            var support = await response.Content.ReadAsAsync<SupportServiceConfig>();

            Log.TraceEnd();
            return support;
        }

        /// <summary>
        /// A GET on the base path, with every criterion sent as a named parameter rather than a
        /// body. filter, order, take and skip are optional and default to null.
        /// </summary>
        public async Task<SearchResult<SupportRequestModel>> SearchAsync(string status, FilterCollection<SupportRequestModel> filter = null, SortOrderCollection<SupportRequestModel> order = null, int? take = null, int? skip = null)
        {
            Log.TraceBegin();

            // The parameter names "status", "filter", "order", "take" and "skip" are fixed. Each
            // value, null or not, goes to AddParam, which decides what enters the dictionary.
            var parms = new Dictionary<string, object>();
            AddParam(parms, "status", status);
            AddParam(parms, "filter", filter);
            AddParam(parms, "order", order);
            AddParam(parms, "take", take);
            AddParam(parms, "skip", skip);

            // The same empty "Support" path as SubmitAsync, but with GET, so the server tells
            // search and submit apart by verb.
            var response = await Connection.HttpGetAsync("Support", parms: parms);

            EnsureSuccessStatusCode(response);

            var supports = await response.Content.ReadAsAsync<SearchResult<SupportRequestModel>>();

            Log.TraceEnd();
            return supports;
        }

        public async Task CancelAsync(Guid id)
        {
            Log.TraceBegin();

            // Cancel is a POST to "{id}/cancel", while accept uses PUT. Only the status is
            // checked.
            var response = await Connection.HttpPostAsync("CancelSupport", args: new[] { id.ToString() });
            EnsureSuccessStatusCode(response);

            Log.TraceEnd();
        }

        public async Task ResolveAsync(Guid id)
        {
            Log.TraceBegin();

            // Resolve mirrors cancel: a POST to "{id}/resolve" with no body read.
            var response = await Connection.HttpPostAsync("ResolveSupport", args: new[] { id.ToString() });
            EnsureSuccessStatusCode(response);

            Log.TraceEnd();
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof(SupportServiceClient));
    }
}
