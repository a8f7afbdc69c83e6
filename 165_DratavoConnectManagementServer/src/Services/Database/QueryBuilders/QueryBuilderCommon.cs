/*
 * Builds a reusable SQL predicate that decides whether the current user may view a given device
 * type. The caller passes the correlated device-type column and the user's roles query. The
 * predicate is true when any role grants access to all device types, or is linked to that type
 * through the device-type closure table.
 */
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.SqTables;
using SqExpress;
using SqExpress.Syntax.Boolean;

namespace Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;

public class QueryBuilderCommon
{
    /// <summary>
    /// Predicate to check if current user has permissions to view the device type.
    /// </summary>
    /// <param name="deviceTypeId">id of the device type.</param>
    /// <param name="tUserRoles">user roles tables.</param>
    /// <returns>predicate to compute if the user has permission to view the device type.</returns>
    public static ExprBoolean GetDeviceTypesPermissionsPredicate(Int32TableColumn deviceTypeId,
        UserAllRolesQuery tUserRoles)
    {
        // No roles query means no restriction: EXISTS(SELECT 1) is always true, so every device
        // type passes.
        if (tUserRoles == null)
        {
            return SqQueryBuilder.Exists(SqQueryBuilder.SelectOne());
        }

        TblRolePermissions tRolePermissions = AllTables.GetRolePermissions();
        TblSecurityRoleDeviceTypes tSecurityRoleDeviceTypes = AllTables.GetSecurityRoleDeviceTypes();
        TblDeviceTypeClosure tDeviceTypeClosure = AllTables.GetDeviceTypeClosure();
        // For each user role, the first branch checks for the all-device-types permission at any
        // level other than None. The second joins the closure rows whose Id is the given type to
        // the role's device types on ParentId, so a grant on a closure parent also covers the
        // type.
        ExprBoolean condition =
            SqQueryBuilder.Exists(
                SqQueryBuilder.SelectOne().From(tUserRoles)
                    .Where(
                        SqQueryBuilder.Exists(SqQueryBuilder.SelectOne().From(tRolePermissions)
                            .Where(tRolePermissions.RoleId == tUserRoles.SecurityRoleId
                                   & tRolePermissions.PermissionType ==
                                   (int)PermissionTypes.AccessToAllDeviceTypes
                                   & tRolePermissions.AccessLevel !=
                                   (int)FunctionPermissions.None))
                        | SqQueryBuilder.Exists(SqQueryBuilder
                            .SelectOne()
                            .From(tDeviceTypeClosure)
                            .InnerJoin(tSecurityRoleDeviceTypes,
                                tSecurityRoleDeviceTypes.DeviceTypeId == tDeviceTypeClosure.ParentId)
                            .Where(tSecurityRoleDeviceTypes.SecurityRoleId ==
                                   tUserRoles.SecurityRoleId
                                   &
                                   tDeviceTypeClosure.Id == deviceTypeId))));
        return condition;
    }
}
