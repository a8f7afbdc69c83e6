/*
 * An Entity Framework Core migration that swaps a stored procedure returning one user's roles for
 * a view listing every user and role pair, where a role is granted either directly or through a
 * group. Up creates the view and drops the procedure. Down recreates the procedure and drops the
 * view, reversing Up. The SQL text lives in constants that are run through migrationBuilder.Sql.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250409180753_IOT-24530-view-user-effective-roles")]
    public partial class IOT24530viewusereffectiveroles : Migration
    {
        /// <summary>
        /// UNION, not UNION ALL, removes duplicate rows. For example, if user 5 holds role 2
        /// directly and also through group 7, the view returns a single row (5, 2).
        /// </summary>
        private const string CreateViewSecurityUserEffectiveSecurityRoles = @"CREATE VIEW [dbo].[ViewSecurityUserEffectiveSecurityRoles] AS
	SELECT
		SU.Id as SecurityUserId,
		SR.Id as SecurityRoleId
	FROM SecurityUsers SU 
	INNER JOIN dbo.SecurityUserRoles SUR 
		ON SU.Id = SUR.SecurityUserId 
	INNER JOIN dbo.SecurityRoles SR 
		ON SUR.SecurityRoleId = SR.Id
UNION
	SELECT
		SU.Id as SecurityUserId,
		SR.Id as SecurityRoleId
	FROM dbo.SecurityUsers SU 
	INNER JOIN dbo.SecurityUserGroups SUG 
		ON SU.Id = SUG.SecurityUserId 
	INNER JOIN dbo.SecurityRoleGroups SRG 
		ON SRG.SecurityGroupId = SUG.SecurityGroupId 
	INNER JOIN dbo.SecurityRoles SR 
		ON SRG.SecurityRoleId = SR.Id";

        private const string DropViewSecurityUserEffectiveSecurityRoles = @"DROP VIEW [dbo].[ViewSecurityUserEffectiveSecurityRoles]";

        private const string DropProcedureGetRolesByUserId = @"DROP PROCEDURE [dbo].[sp_GetRolesByUserId]";

        private const string CreateProcedureGetRolesByUserId = @"CREATE PROCEDURE [dbo].[sp_GetRolesByUserId]
    @userId int
AS
BEGIN
	SET NOCOUNT ON;

	select 
		SR.Id,
		SR.Name,
		SR.ExternalId,
		SR.Created,
		SR.LastModified
	from 
		SecurityUsers SU inner join 
		SecurityUserRoles SUR on SU.Id = SUR.SecurityUserId inner join
		SecurityRoles SR on SUR.SecurityRoleId = SR.Id
	Where 
		SU.Id = @userId

	UNION

	select 
		SR.Id,
		SR.Name,
		SR.ExternalId,
		SR.Created,
		SR.LastModified
	from 
		SecurityUsers SU inner join 
		SecurityUserGroups SUG on SU.Id = SUG.SecurityUserId inner join 
		SecurityRoleGroups SRG on SRG.SecurityGroupId = SUG.SecurityGroupId inner join
		SecurityRoles SR on SRG.SecurityRoleId = SR.Id
	where
		SU.Id = @userId

END";

        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(CreateViewSecurityUserEffectiveSecurityRoles);
            migrationBuilder.Sql(DropProcedureGetRolesByUserId);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // These statements are independent of each other, since the procedure reads the base
            // tables rather than the view.
            migrationBuilder.Sql(CreateProcedureGetRolesByUserId);
            migrationBuilder.Sql(DropViewSecurityUserEffectiveSecurityRoles);
        }
    }
}
