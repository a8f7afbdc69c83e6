using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Security.Models;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;

namespace Dratavo.HelpDesk.Service.Client
{
    /// <summary>
    /// Client of the user-info service.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class UserInfoServiceClient : BasicConnection, IUserInfoService
    {
        public UserInfoServiceClient(IRestApiConfig config)
        {
            // "UserInfo" has the path {0}. Callers fill it with an id, or with string.Empty to
            // reach the base userinfo URI.
            InitConnectionWithDefaults(config, new RestApiConfigModel
            {
                Name = "UserInfo",
                BaseUri = "https://localhost/sotixsight/userinfo/",
                PortNumber = 443,
                ApiEndPoints = new List<IEndPointConfig>
                {
                    new EndPointConfigElement { Name = "AnonymousUser", Path = "anonymous" },
                    new EndPointConfigElement { Name = "UserInfo", Path = "{0}" },
                    new EndPointConfigElement { Name = "CurrentUser", Path = "current" },
                    new EndPointConfigElement { Name = "UserInfoLookup", Path = "lookup" },
                    new EndPointConfigElement { Name = "Refresh", Path = "{0}/refresh" }
                }
            });
        }

        public async Task<UserInfoModel> GetAnonymousUser()
        {
            using (var response = await Connection.HttpGetAsync("AnonymousUser"))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<UserInfoModel>();
            }
        }

        public async Task<UserInfoModel> GetCurrentUser()
        {
            using (var response = await Connection.HttpGetAsync("CurrentUser"))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<UserInfoModel>();
            }
        }

        public async Task<UserInfoModel> GetUserInfo(int userInfoId)
        {
            // There are no query parameters. The numeric id is turned into text to fill {0}.
            using (var response = await Connection.HttpGetAsync("UserInfo", null, userInfoId.ToString()))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<UserInfoModel>();
            }
        }

        /// <summary>
        /// With a null emailAddress, the email and name entries are still added, with null values.
        /// </summary>
        public async Task<UserInfoModel> GetUserInfo(string userName, string domain, Contracts.Email.EmailAddressModel emailAddress)
        {
            var parms = new Dictionary<string, object>
            {
                { "userName", userName },
                { "domain", domain },
                { "email", emailAddress?.Address },
                { "name", emailAddress?.Name }
            };
            using (var response = await Connection.HttpGetAsync("UserInfoLookup", parms))
            {
                // This is the only method here that maps NotFound to null instead of passing the
                // status to EnsureSuccessStatusCode.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    return null;
                }

                // Any other failing status goes to EnsureSuccessStatusCode before the body is
                // read.
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<UserInfoModel>();
            }
        }

        public async Task<UserInfoModel> CreateUserInfo(UserInfoModel userInfo)
        {
            // string.Empty fills {0}, so the new record is posted to the base userinfo URI without
            // an id.
            using (var response = await Connection.HttpPostJsonAsync("UserInfo", userInfo, null, string.Empty))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<UserInfoModel>();
            }
        }

        public async Task<UserInfoModel> UpdateUserInfo(int userInfoId, UserInfoModel userInfo)
        {
            // The id fills {0} and the whole model is sent with PUT. The returned model is read
            // from the response.
            using (var response = await Connection.HttpPutJsonAsync("UserInfo", userInfo, null, userInfoId.ToString()))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<UserInfoModel>();
            }
        }

        /// <summary>
        /// Every filter is optional. isLdap, isLocal and isNotLdap are sent as separate flags and
        /// are not combined here.
        /// </summary>
        public async Task<IEnumerable<UserInfoModel>> SearchUserInfo(string searchText = null, IEnumerable<int> userInfoIds = null, IEnumerable<int> excludeIds = null, FilterCollection<UserInfoModel> filter = null, bool? isLdap = null, bool? isLocal = null, bool? isNotLdap = null, IEnumerable<string> groups = null, bool? searchExternal = null, bool? includeSaved = null, int? count = null)
        {
            var parms = new Dictionary<string, object>();
            QueryParameters.AddText(parms, "searchText", searchText);
            QueryParameters.AddCsv(parms, "userInfoIds", userInfoIds);
            QueryParameters.AddCsv(parms, "excludeIds", excludeIds);
            QueryParameters.AddFilter(parms, filter);
            AddParam(parms, "isLdap", isLdap);
            AddParam(parms, "isLocal", isLocal);
            AddParam(parms, "isNotLdap", isNotLdap);
            QueryParameters.AddCsv(parms, "groups", groups);
            AddParam(parms, "searchExternal", searchExternal);
            AddParam(parms, "includeSaved", includeSaved);
            AddParam(parms, "count", count);
            // The empty {0} makes this a GET on the base userinfo URI, the same URI CreateUserInfo
            // posts to.
            using (var response = await Connection.HttpGetAsync("UserInfo", parms, string.Empty))
            {
                EnsureSuccessStatusCode(response);
                return await response.Content.ReadAsAsync<IEnumerable<UserInfoModel>>();
            }
        }

        public async Task RefreshCacheAsync(int userInfoId)
        {
            // new object() supplies an empty JSON body. Only the id in the path carries data.
            using (var response = await Connection.HttpPostJsonAsync("Refresh", new object(), null, userInfoId.ToString()))
            {
                EnsureSuccessStatusCode(response);
            }
        }

        public async Task DeleteUserInfo(int userInfoId)
        {
            // Nothing is read back. A failing status is the only outcome the caller sees besides
            // completion.
            using (var response = await Connection.HttpDeleteAsync("UserInfo", null, userInfoId.ToString()))
            {
                EnsureSuccessStatusCode(response);
            }
        }
    }
}
