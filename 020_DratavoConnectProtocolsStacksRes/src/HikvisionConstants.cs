/*
 * Holds fixed message identifier strings for user management: adding, modifying and deleting users
 * and reading or setting their permissions.
 */
namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities;

public static class HikvisionConstants
{
    public const string AddOrModifyUserMessageId = "AddOrModifyUser";
    public const string DeleteUserMessageId = "DeleteUser";
    public const string GetUserPermissionsMessageId = "GetUserPermissions";
    /// <summary>
    /// AddUser and ModifyUser are kept separate from the combined AddOrModifyUser identifier.
    /// </summary>
    public const string AddUserMessageId = "AddUser";
    public const string ModifyUserMessageId = "ModifyUser";
    public const string SetViewerUserPermissionsMessageId = "SetViewerUserPermissions";
    public const string SetOperatorUserPermissionsMessageId = "SetOperatorUserPermissions";
}
