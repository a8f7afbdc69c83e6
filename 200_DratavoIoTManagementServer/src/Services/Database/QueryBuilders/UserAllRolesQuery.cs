using SqExpress;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Type;
using Dratavo.IoT.ManagementServer.DataStructures.SqTables;
using static Dratavo.IoT.ManagementServer.DataStructures.SqTables.AllTables;
using static SqExpress.SqQueryBuilder;

namespace Dratavo.IoT.ManagementServer.Services.Database.QueryBuilders
{
    /// <summary>
    /// Represents a query that retrieves all user roles, including roles assigned directly and through groups.
    /// </summary>
    public class UserAllRolesQuery : DerivedTableBase
    {
        private readonly int userId;
        public readonly Int32CustomColumn SecurityRoleId;

        public UserAllRolesQuery(int userId) : base()
        {
            this.userId = userId;
            // The output column takes the field name, so callers can reference the role id through
            // this column when joining the derived table.
            SecurityRoleId = CreateInt32Column(nameof(SecurityRoleId));
        }

        /// <summary>
        /// Creates the SELECT query representing all user roles.
        /// </summary>
        /// <returns>The SELECT query.</returns>
        protected override IExprSubQuery CreateQuery()
        {
            var securityRoles = GetSecurityRoles();
            var userRoles = GetSecurityUserRoles();
            var userGroups = GetSecurityUserGroups();
            var roleGroups = GetSecurityRoleGroups();

            // Roles come from SecurityRoles filtered by EXISTS, so a role reached both directly
            // and through one or more groups appears once rather than once per path.
            return Select(SelectRoles(securityRoles))
                .From(securityRoles)
                .Where(UserRoleExists(securityRoles, userRoles) | RoleGroupExists(securityRoles, userGroups, roleGroups))
                .Done();
        }


        /// <summary>
        /// Creates the aliased primary key column of the SecurityRoles table.
        /// </summary>
        /// <param name="securityRoles">The SecurityRoles table.</param>
        /// <returns>The selecting proxy.</returns>
        private SelectingProxy SelectRoles(TblSecurityRoles securityRoles)
        {
            return securityRoles.Id.As(SecurityRoleId);
        }

        /// <summary>
        /// Creates a predicate that checks if a user role exists.
        /// </summary>
        private ExprBoolean UserRoleExists(TblSecurityRoles securityRoles, TblSecurityUserRoles userRoles)
        {
            // Correlated on securityRoles.Id, so this is evaluated per candidate role; userId goes
            // in as a parameter value, not a column.
            return Exists(SelectOne()
                .From(userRoles)
                .Where(userRoles.SecurityRoleId == securityRoles.Id
                       & userRoles.SecurityUserId == userId)
            );
        }

        /// <summary>
        /// Creates a predicate that checks if a role group exists.
        /// </summary>
        private ExprBoolean RoleGroupExists(TblSecurityRoles securityRoles, TblSecurityUserGroups userGroups, TblSecurityRoleGroups roleGroups)
        {
            // The join pairs each group the user belongs to with the roles of that group; one
            // matching row is enough for the role to qualify.
            return Exists(SelectOne()
                .From(roleGroups)
                .InnerJoin(userGroups,
                    userGroups.SecurityGroupId == roleGroups.SecurityGroupId)
                .Where(roleGroups.SecurityRoleId == securityRoles.Id
                       & userGroups.SecurityUserId == userId)
            );
        }
    }
}
