/*
 * Resolves user records in bulk from user names or from e-mail addresses, so stored names and
 * addresses can be matched to users.
 */
using System.Collections.Generic;
using Dratavo.HelpDesk.Service.Contracts.UserInfo;

namespace Dratavo.HelpDesk.Utility.DatabaseMigration
{
    public interface IUserInfoMigrationProvider
    {
        IEnumerable<UserInfoModel> GetUserInfoByUserName(IEnumerable<string> userNames);
        IEnumerable<UserInfoModel> GetUserInfoByEmail(IEnumerable<string> emails);
    }
}
