using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.Activity;

namespace Dratavo.HelpDesk.Service.Client
{
    /// <summary>
    /// Client of the activity service.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class ActivityServiceClient : BasicConnection, IActivityService
    {
        public ActivityServiceClient(IRestApiConfig config)
        {
            // Paths are relative to BaseUri, and "{0}" is filled from each call's id. For example,
            // ChildActivities with id 7 gives "7/activities".
            InitConnectionWithDefaults(config, new RestApiConfigModel
            {
                Name = "Activity",
                BaseUri = "https://localhost/sotixsight/activity/",
                PortNumber = 443,
                ApiEndPoints = new List<IEndPointConfig>
                {
                    new EndPointConfigElement { Name = "Activities", Path = "" },
                    new EndPointConfigElement { Name = "Activity", Path = "{0}" },
                    new EndPointConfigElement { Name = "ChildActivities", Path = "{0}/activities" }
                }
            });
        }

        /// <summary>
        /// Sent as its own type, so the fields of the kind of activity reach the service.
        /// </summary>
        public Task<ActivityModel> CreateActivity(ActivityModel activityModel)
        {
            return PostActivity(Connection.HttpPostJsonAsync<object>("Activities", activityModel));
        }

        public Task<ActivityModel> CreateChildActivity(int id, ActivityModel newActivity)
        {
            // Posted as object like CreateActivity, so the fields of the kind of activity are
            // kept, under the parent's id.
            return PostActivity(Connection.HttpPostJsonAsync<object>("ChildActivities", newActivity, null, id.ToString()));
        }

        public async Task<ActivityModel> GetActivity(int id)
        {
            using (var response = await Connection.HttpGetAsync("Activity", null, id.ToString()))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<ActivityModel>();
            }
        }

        /// <summary>
        /// Shared by both create calls: the body is read only after EnsureSuccessStatusCode has
        /// checked the status, and the response is disposed once read.
        /// </summary>
        private async Task<ActivityModel> PostActivity(Task<HttpResponseMessage> request)
        {
            using (var response = await request)
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<ActivityModel>();
            }
        }
    }
}
