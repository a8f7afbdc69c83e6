/*
 * EF Core migration that runs raw SQL to add a SQL Server view of each user's effective roles and
 * to drop the stored procedure sp_GetRolesByUserId. Down restores the procedure from its full text
 * and drops the view, so the two methods undo each other.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations {
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250409180753_IOT-24530-view-user-effective-roles")]
    public partial class IOT24530viewusereffectiveroles : Migration {
        /// <summary>
        /// Pairs each user with every role, whether assigned directly or inherited through a group
        /// via SecurityRoleGroups; UNION removes duplicates, so a role held both ways yields one
        /// row.
        /// </summary>
        private const string CreateViewSecurityUserEffectiveSecurityRoles =
            @"CREATE VIEW [dbo].[ViewSecurityUserEffectiveSecurityRoles] AS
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

        private const string DropViewSecurityUserEffectiveSecurityRoles =
            "DROP VIEW [dbo].[ViewSecurityUserEffectiveSecurityRoles]";

        private const string DropProcedureGetRolesByUserId = "DROP PROCEDURE [dbo].[sp_GetRolesByUserId]";

        private const string CreateProcedureGetRolesByUserId =
            @"CREATE PROCEDURE [dbo].[sp_GetRolesByUserId]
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

        protected override void Up(MigrationBuilder migrationBuilder) {
            migrationBuilder.Sql(CreateViewSecurityUserEffectiveSecurityRoles);
            migrationBuilder.Sql(DropProcedureGetRolesByUserId);
        }

        /// <summary>
        /// Runs Up's steps in reverse: recreate the procedure, then drop the view.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder) {
            migrationBuilder.Sql(CreateProcedureGetRolesByUserId);
            migrationBuilder.Sql(DropViewSecurityUserEffectiveSecurityRoles);
        }
    }
}
