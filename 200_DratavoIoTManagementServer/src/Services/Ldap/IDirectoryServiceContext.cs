/*
 * Defines a disposable contract for directory lookups: authenticating a user, resolving users and
 * groups by SID, and searching by expression, plus an enumeration of principal kinds.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.Services.Ldap
{
    public enum ADPrincipalType
    {
        BuiltIn,
        User,
        LocalGroup,
        GlobalGroup,
    }

    public interface IDirectoryServiceContext : IDisposable
    {
        Schema Schema { get; }
        UserPrincipal Authenticate(string userName, string password);
        GroupPrincipal GetGroupBySid(string sid);
        List<GroupPrincipal> GetPrincipalGroups(PrincipalBase principal);
        UserPrincipal GetUserBySid(string sid);
        /// <summary>
        /// Goes from a group SID to its users, the reverse of GetPrincipalGroups, which goes from a
        /// principal to its groups.
        /// </summary>
        List<UserPrincipal> SearchUsersByGroupSid(string sid);
        List<GroupPrincipal> SearchGroups(string expression);
        List<UserPrincipal> SearchUsers(string expression);
    }
}
