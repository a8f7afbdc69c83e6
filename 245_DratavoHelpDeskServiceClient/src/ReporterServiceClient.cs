using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Reporter;

namespace Dratavo.HelpDesk.Service.Client
{
    /// <summary>
    /// Client of the reporter service.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ReporterServiceClient : BasicConnection, IReporterService
    {
        public ReporterServiceClient(IRestApiConfig config)
        {
            InitConnectionWithDefaults(config, new RestApiConfigModel
            {
                Name = "Reporter",
                BaseUri = "https://localhost/sotixsight/reporter/",
                PortNumber = 443,
                ApiEndPoints = new List<IEndPointConfig>
                {
                    new EndPointConfigElement { Name = "Reporters", Path = "" },
                    new EndPointConfigElement { Name = "Reporter", Path = "{0}" }
                }
            });
        }

        public async Task<IEnumerable<ReporterModel>> GetReporters(IEnumerable<int> reporterIds = null, FilterCollection<ReporterModel> filter = null, string searchText = null,
            IEnumerable<int> excludeIds = null, int? take = null, bool? searchExternal = null, bool? possibleBillable = null)
        {
            var parms = new Dictionary<string, object>();
            // Null lists, filter and text add no parameter. An empty list still sends its key with
            // an empty value.
            QueryParameters.AddCsv(parms, "reporterIds", reporterIds);
            QueryParameters.AddFilter(parms, filter);
            QueryParameters.AddText(parms, "searchText", searchText);
            QueryParameters.AddCsv(parms, "excludeIds", excludeIds);
            AddParam(parms, "take", take);
            AddParam(parms, "searchExternal", searchExternal);
            // possibleBillable goes out under the query name "includeSavedReporters"; the service
            // reads it by that name, so keep the two in step.
            AddParam(parms, "includeSavedReporters", possibleBillable);
            using (var response = await Connection.HttpGetAsync("Reporters", parms))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<IEnumerable<ReporterModel>>();
            }
        }

        public async Task<ReporterModel> GetReporter(int id)
        {
            using (var response = await Connection.HttpGetAsync("Reporter", null, id.ToString()))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<ReporterModel>();
            }
        }

        public async Task<ReporterModel> CreateReporter(NewReporterModel requestParameters)
        {
            // Creation posts to the same empty path that GetReporters reads.
            using (var response = await Connection.HttpPostJsonAsync("Reporters", requestParameters))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<ReporterModel>();
            }
        }

        public async Task<ReporterModel> UpdateReporter(int id, ReporterModel requestParameters)
        {
            // The id fills the path, and the body is the whole model as given.
            using (var response = await Connection.HttpPutJsonAsync("Reporter", requestParameters, null, id.ToString()))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<ReporterModel>();
            }
        }
    }
}
