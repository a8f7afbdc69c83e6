/*
 * Builds a derived table of the security roles a given user holds, either directly through a
 * user-role row or through a group that both the user and the role belong to. The outer query
 * reads the roles table and keeps a role row when either of two EXISTS subqueries finds a match.
 */
using SqExpress;
using SqExpress.Syntax.Boolean;
using SqExpress.Syntax.Boolean.Predicate;
using SqExpress.Syntax.Names;
using SqExpress.Syntax.Select;
using Dratavo.Connect.ManagementServer.DataStructures.SqTables;

namespace Dratavo.Connect.ManagementServer.Services.Database.QueryBuilders;

/// <summary>
/// Derived table provider that returns all role IDs a user has access to, including roles inherited through security groups.
/// </summary>
public class UserAllRolesQuery(int userId) : DerivedTableBase
{
    /// <summary>
    /// Sole output column; the role Id is aliased to it so callers can join on this derived table.
    /// </summary>
    public readonly Int32CustomColumn SecurityRoleId = CreateInt32Column(nameof(SecurityRoleId));

    protected override IExprSubQuery CreateQuery()
    {
        var tblSecurityRoles = AllTables.GetSecurityRoles();
        var tblSecurityUserRoles = AllTables.GetSecurityUserRoles();
        var tblSecurityUserGroups = AllTables.GetSecurityUserGroups();
        var tblSecurityRoleGroups = AllTables.GetSecurityRoleGroups();

        // EXISTS tests, unlike joins, never repeat a role row, even when the user reaches it
        // directly and through several groups.
        return SqQueryBuilder
            .Select(tblSecurityRoles.Id.As(SecurityRoleId))
            .From(tblSecurityRoles)
            .Where
            (
                SqQueryBuilder.Exists
                (
                    SqQueryBuilder.SelectOne()
                        .From(tblSecurityUserRoles)
                        .Where
                        (
                            tblSecurityUserRoles.SecurityRoleId == tblSecurityRoles.Id &
                            tblSecurityUserRoles.SecurityUserId == userId
                        )
                ) |
                SqQueryBuilder.Exists
                (
                    SqQueryBuilder.SelectOne()
                        .From(tblSecurityRoleGroups)
                        .InnerJoin(tblSecurityUserGroups, tblSecurityUserGroups.SecurityGroupId == tblSecurityRoleGroups.SecurityGroupId)
                        .Where
                        (
                            tblSecurityRoleGroups.SecurityRoleId == tblSecurityRoles.Id &
                            tblSecurityUserGroups.SecurityUserId == userId
                        )
                )
            )
            .Done();
    }
}
