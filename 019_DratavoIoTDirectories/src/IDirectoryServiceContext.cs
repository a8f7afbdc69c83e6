/*
 * Defines directory operations: authenticating by name and password, looking up users and groups
 * by SID, listing a principal's groups, searching by expression, and exposing the schema.
 */
using Dratavo.IoT.Directories.Models;
using Dratavo.IoT.Directories.Schema;

namespace Dratavo.IoT.Directories;

public interface IDirectoryServiceContext : IDisposable
{
    Schema.Schema Schema { get; }

    UserPrincipal? Authenticate(string userName, string password);

    GroupPrincipal? GetGroupBySid(string sid);

    List<GroupPrincipal> GetPrincipalGroups(PrincipalBase principal, bool bypassCache = false);

    UserPrincipal? GetUserBySid(string sid);

    List<UserPrincipal> SearchUsersByGroupSid(string sid);

    List<GroupPrincipal> SearchGroups(string expression);

    List<UserPrincipal> SearchUsers(string expression);
}
