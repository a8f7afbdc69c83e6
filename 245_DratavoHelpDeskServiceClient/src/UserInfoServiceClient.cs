using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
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
            InitConnectionWithDefaults(config, new RestApiConfigModel
            {
                Name = "UserInfo",
                BaseUri = "https://localhost/sotixsight/userinfo/",
                PortNumber = 443,
                ApiEndPoints = new List<IEndPointConfig>
                {
                    new EndPointConfigElement { Name = "AnonymousUser", Path = "anonymous" },
                    new EndPointConfigElement { Name = "UserInfo", Path = "{0}" }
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

        public async Task DeleteUserInfo(int userInfoId)
        {
            using (var response = await Connection.HttpDeleteAsync("UserInfo", null, userInfoId.ToString()))
            {
                EnsureSuccessStatusCode(response);
            }
        }
    }
}
