/*
 * Declares access to the current execution context. DefineExecutionContext takes a concrete
 * ExecutionContext, while the property exposes it as IExecutionContext. IsAllowed checks a
 * permission type against function permissions.
 */
using Dratavo.IoT.ManagementServer.DataStructures.Permissions;
using Dratavo.IoT.ManagementServer.Utilities;

namespace Dratavo.IoT.ManagementServer.Services;

public interface IExecutionContextService
{
    IExecutionContext ExecutionContext { get; }

    void DefineExecutionContext(ExecutionContext eContext);

    bool IsAllowed(PermissionTypes permissionType, FunctionPermissions permission);
}
