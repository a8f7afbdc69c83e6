/*
 * Entity Framework Core migration that replaces the SQL Server view UserEffectiveRolesView in the
 * dbo schema with raw SQL, and drops it again on rollback. Up and Down both begin with the same
 * existence check, so either one runs whether or not the view is present. BuildTargetModel is
 * empty, so this migration adds no model snapshot of its own.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.IoT.ManagementServer.Database;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250409180753_IOT-24530-view-user-effective-roles")]
    public partial class IOT24530viewusereffectiveroles : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The existence check lets the create statement run on a database that already has
            // this view. The inner joins keep only rows whose USER_ID row has TYPE 'User' and
            // whose super entity row has TYPE 'Role'.
            migrationBuilder.Sql(@"
IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_NAME = 'UserEffectiveRolesView' AND TABLE_SCHEMA = 'dbo')  )
BEGIN
	drop view UserEffectiveRolesView
END

/*
	This view selects the role effective rights for a user and a claim.
	Only a super entity can have effective rights (a role is a user with the type user)

	Only the roles that belong to the claim are included in the output of the view and
	only the roles to which the user belongs to are included.
*/
create view UserEffectiveRolesView as 
select USER_ID, RO.KEY_ID as ROLE_ID, CLAIM_ID
from UserEntityToSuperEntityToClaimView as S
inner join [USER] AS UH on UH.KEY_ID = S.USER_ID and UH.TYPE = 'User'
inner join [USER] AS RO on RO.KEY_ID = S.SUPER_ENTITY_ID and RO.TYPE = 'Role'
inner join USER_USER AS UR on UR.KEY_ID = RO.KEY_ID
inner join USER_CLAIM AS CL on CL.KEY_ID = S.CLAIM_ID
inner join USER_USER AS CR on CR.KEY_ID = CL.KEY_ID
");    
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rolling back only drops the view and recreates nothing, so no view of this name
            // remains afterwards.
            migrationBuilder.Sql(@"
IF (EXISTS (SELECT * FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_NAME = 'UserEffectiveRolesView' AND TABLE_SCHEMA = 'dbo')  )
BEGIN
	drop view UserEffectiveRolesView
END");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
        }
    }
}
