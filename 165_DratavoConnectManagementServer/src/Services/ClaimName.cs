/*
 * Enumerates claim kinds with explicit values 0 through 13, so each member keeps a fixed integer.
 */
namespace Dratavo.Connect.ManagementServer.Services;

public enum ClaimName
{
    FirstName = 0,
    LastName = 1,
    Email = 2,
    UserName = 3,
    Roles = 4,
    RoleIds = 5,
    UniqueNumber = 6,
    UserIdRef = 7,
    GroupIdRef = 8,
    MemberOf = 9,
    UserId = 10,
    LocalUser = 11,
    Permissions = 12,
    SessionIndex = 13,
}
