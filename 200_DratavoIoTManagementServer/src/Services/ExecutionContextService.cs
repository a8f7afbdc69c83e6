/*
 * Keeps an execution context per async call chain and checks the current user's permissions
 * against it. A caller sets the context with DefineExecutionContext, and later reads of
 * ExecutionContext and IsAllowed in that chain see it. A readonly struct groups a permission
 * mapping with two group flags.
 */
using System.Collections.Generic;
using System.Threading;
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.Utilities;
using ExecutionContext = Dratavo.IoT.ManagementServer.Utilities.ExecutionContext;

namespace Dratavo.IoT.ManagementServer.Services;

public class ExecutionContextService : IExecutionContextService
{
    /// <summary>
    /// Static, so every service instance shares it, but AsyncLocal keeps a separate value per async
    /// call chain, and that value flows into awaited and child tasks.
    /// </summary>
    private static readonly AsyncLocal<ExecutionContext> executionContext = new();

    public IExecutionContext ExecutionContext => executionContext.Value;

    public void DefineExecutionContext(ExecutionContext eContext)
    {
        executionContext.Value = eContext;
    }

    /// <summary>
    /// A permission type missing from the user's map denies access. Otherwise one shared bit is
    /// enough: mask 0b0101 against requested 0b0110 overlaps at 0b0100, so access is allowed.
    /// </summary>
    public bool IsAllowed(PermissionTypes permissionType, FunctionPermissions permission)
    {
        if (!ExecutionContext.User.Permissions.TryGetValue(permissionType, out var permissionMask))
            return false;

        if ((permissionMask & permission) == 0)
            return false;

        return true;
    }
}

public readonly struct PermissionAccessMappings(
    Dictionary<PermissionTypes, FunctionPermissions> accessMappings, bool groupSpecificActionPermissions,
    bool groupSpecificDevTypePermissions)
{
    public readonly Dictionary<PermissionTypes, FunctionPermissions> AccessMappings = accessMappings;
    public readonly bool GroupSpecificActionPermissions = groupSpecificActionPermissions;
    public readonly bool GroupSpecificDevTypePermissions = groupSpecificDevTypePermissions;

    /// <summary>
    /// Outputs follow field declaration order.
    /// </summary>
    public void Deconstruct(out Dictionary<PermissionTypes, FunctionPermissions> accessMappings, out bool accessToAllActionsInAllGroups, out bool accessToAllTypesInAllGroups)
    {
        accessMappings = AccessMappings;
        accessToAllActionsInAllGroups = GroupSpecificActionPermissions;
        accessToAllTypesInAllGroups = GroupSpecificDevTypePermissions;
    }
}
