namespace Dratavo.HelpDesk.Service.Contracts.UserInfo
{
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Client.Connection;
    using Dratavo.HelpDesk.Framework.Client.Models;
    using System.Collections.Generic;

    /// <summary>
    /// The user-info service: the users known to the help desk.
    /// </summary>
    public interface IUserInfoService : IBasicConnection
    {
        /// <summary>
        /// The shared account that replaces anonymized users.
        /// </summary>
        Task<UserInfoModel> GetAnonymousUser();

        Task DeleteUserInfo(int userInfoId);

        /// <summary>
        /// Has the service read the user's details again from their source (directory, MC) into its cache.
        /// </summary>
        Task RefreshCacheAsync(int userInfoId);

        Task<UserInfoModel> GetUserInfo(int userInfoId);

        /// <summary>
        /// The user of the given account name (and domain) or of the given e-mail address; null when none is known.
        /// </summary>
        Task<UserInfoModel> GetUserInfo(string userName, string domain, Dratavo.HelpDesk.Service.Contracts.Email.EmailAddressModel emailAddress);

        Task<UserInfoModel> CreateUserInfo(UserInfoModel userInfo);

        Task<UserInfoModel> UpdateUserInfo(int userInfoId, UserInfoModel userInfo);

        /// <summary>
        /// The user of the token the connection carries.
        /// </summary>
        Task<UserInfoModel> GetCurrentUser();

        /// <summary>
        /// The users matching the text, ids, filter and kinds given; a count of 0 means no limit.
        /// </summary>
        Task<IEnumerable<UserInfoModel>> SearchUserInfo(string searchText = null, IEnumerable<int> userInfoIds = null, IEnumerable<int> excludeIds = null, FilterCollection<UserInfoModel> filter = null, bool? isLdap = null, bool? isLocal = null, bool? isNotLdap = null, IEnumerable<string> groups = null, bool? searchExternal = null, bool? includeSaved = null, int? count = null);
    }
}
