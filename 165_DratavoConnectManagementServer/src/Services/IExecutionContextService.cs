using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.Utilities;
using ExecutionContext = Dratavo.Connect.ManagementServer.Utilities.ExecutionContext;

namespace Dratavo.Connect.ManagementServer.Services;

public interface IExecutionContextService
{
    /// <summary>
    /// The context that IsAllowed checks against.
    /// </summary>
    IExecutionContext ExecutionContext { get; }

    /// <summary>
    /// Sets the context that later permission checks read.
    /// </summary>
    void DefineExecutionContext(ExecutionContext eContext);

    /// <summary>
    /// Returns true if user have requested permissions for given op and this op is allowed in AllowedMask.
    /// </summary>
    bool IsAllowed(PermissionTypes permissionType, FunctionPermissions permission);
}
