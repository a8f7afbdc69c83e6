using System.Threading;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Utilities;
using ExecutionContext = Dratavo.Connect.ManagementServer.Utilities.ExecutionContext;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Permission checks run against whatever context was last defined for the current async flow, so
/// DefineExecutionContext must run before IsAllowed in each request.
/// </summary>
public class ExecutionContextService : IExecutionContextService
{
    /// <summary>
    /// AsyncLocal keeps the value with the async flow across awaits, so concurrent requests on
    /// shared threads do not see each other's context.
    /// </summary>
    private static readonly AsyncLocal<ExecutionContext> executionContext = new AsyncLocal<ExecutionContext>();

    /// <summary>
    ///     Store execution context data in the thread execution storage.
    /// </summary>
    public IExecutionContext ExecutionContext => executionContext.Value;

    /// <summary>
    ///     Define thread execution context for servicing current web request.
    /// </summary>
    public void DefineExecutionContext(ExecutionContext eContext)
    {
        executionContext.Value = eContext;
    }

    /// <summary>
    ///     Check whether the function permission is allowed in this context.
    /// </summary>
    public bool IsAllowed(PermissionTypes permissionType, FunctionPermissions permission)
    {
        //Functions types which are not listed in the current user context will not be allowed.
        if (!ExecutionContext.User.Permissions.TryGetValue(permissionType, out var permissionValue) ||
            (permissionValue & permission) == FunctionPermissions.None)
            return false;
        // Allowed when any bit of the requested permission is set, so a combined flag value passes
        // if the user holds just one of its flags.
        return true;
    }
}
