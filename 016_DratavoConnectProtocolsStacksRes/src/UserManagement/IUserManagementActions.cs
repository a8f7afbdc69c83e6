/*
 * Declares the user management steps. Each one reads the shared PendingUserManagementInfo and
 * returns the UserManagementCommand a caller can use to choose the next step.
 */
using Dratavo.Connect.Protocols.Stacks.Base.Communication;
using static Dratavo.Connect.Protocols.Stacks.Base.RestCustomStateMachines;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Rest.UserManagement;

/// <summary>
/// Defines the actions available to the user management state machine.
/// </summary>
public interface IUserManagementActions
{
    void AddConnection(IConnection connection, ConnectionType type = ConnectionType.None);

    Task<UserManagementCommand> FetchCurrentListAsync(PendingUserManagementInfo info);
    /// <summary>
    /// This is the only synchronous step. It returns a command without awaiting I/O.
    /// </summary>
    UserManagementCommand SelectWriteOperation(PendingUserManagementInfo info);
    /// <summary>
    /// The update, add, delete and permission steps have the same signature, so a caller can
    /// dispatch to any of them.
    /// </summary>
    Task<UserManagementCommand> UpdateUserAsync(PendingUserManagementInfo info);
    Task<UserManagementCommand> AddUserAsync(PendingUserManagementInfo info);
    Task<UserManagementCommand> DeleteUserAsync(PendingUserManagementInfo info);
    Task<UserManagementCommand> SetUserPermissionsAsync(PendingUserManagementInfo info);
}
