namespace Dratavo.HelpDesk.Service.Contracts.UserInfo
{
    using System.Threading.Tasks;
    using Dratavo.HelpDesk.Framework.Client.Connection;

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
    }
}
