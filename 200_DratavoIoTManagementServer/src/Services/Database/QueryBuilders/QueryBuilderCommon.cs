/*
 * Builds an SqExpress predicate that limits a device-type column to the types that a user's
 * security roles may see, for embedding in larger queries.
 */
using SqExpress;
using SqExpress.Syntax;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Boolean.Predicate;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select;
using SqExpress.Syntax.Value;
using Dratavo.IoT.ManagementServer.DataStructures.SqTables;
using Dratavo.IoT.ManagementServer.Definitions.Services.Db;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;

namespace Dratavo.IoT.ManagementServer.Services.Database.QueryBuilders
{
    public class QueryBuilderCommon
    {
        /// <summary>
        /// The predicate holds when some role in tUserRoles either has a device-type permission
        /// whose access level is not None, which admits every type, or is assigned a device type
        /// that the closure lists as a ParentId of deviceTypeId. Example: a role assigned type 5
        /// and a closure row (Id 9, ParentId 5) together admit type 9.
        /// </summary>
        public static ExprBoolean GetDeviceTypesPermissionsPredicate(Int32TableColumn deviceTypeId, UserAllRolesQuery tUserRoles)
        {
            // Null roles yield EXISTS (SELECT 1), which is always true, so no restriction is
            // applied.
            if (tUserRoles == null) return SqQueryBuilder.Exists(SqQueryBuilder.SelectOne());

            TblRolePermissions rolePermissions = AllTables.GetRolePermissions();
            TblSecurityRoleDeviceTypes securityRoleDeviceTypes = AllTables.GetSecurityRoleDeviceTypes();
            TblDeviceTypeClosure tDeviceTypeClosure = AllTables.GetDeviceTypeClosure();

            var query = SqQueryBuilder.Exists(SqQueryBuilder.SelectOne()
                .From(tUserRoles)
                .Where(SqQueryBuilder.Exists(SqQueryBuilder.SelectOne()
                        .From(rolePermissions)
                        .Where(rolePermissions.RoleId == tUserRoles.SecurityRoleId & rolePermissions.PermissionType == (int)PermissionType.DeviceType & rolePermissions.AccessLevel != (int)AccessLevel.None)) |
                    SqQueryBuilder.Exists(SqQueryBuilder.SelectOne()
                        .From(tDeviceTypeClosure)
                        .InnerJoin(securityRoleDeviceTypes,
                            securityRoleDeviceTypes.DeviceTypeId == tDeviceTypeClosure.ParentId)
                        .Where(securityRoleDeviceTypes.SecurityRoleId == tUserRoles.SecurityRoleId &
                               tDeviceTypeClosure.Id == deviceTypeId))));
            return query;
        }
    }
}
