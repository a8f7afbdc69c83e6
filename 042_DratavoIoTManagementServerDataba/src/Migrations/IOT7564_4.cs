/*
 * Installs the stored procedure sp_GetRolesByUserId, which lists the roles a user holds directly
 * and through groups. It relies on the SecurityUserGroups table created in IOT7564_3.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;

    public partial class IOT7564_4 : DbMigration
    {
        /// <summary>
        /// The second branch goes from user to group to role. UNION removes duplicate rows, so a
        /// role held both directly and through a group is returned once.
        /// </summary>
        public override void Up()
        {
			// Add stored procedure to get all security roles by given User Id
			Sql(@"
CREATE PROCEDURE [dbo].[sp_GetRolesByUserId]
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

END
");	
		}
        
        /// <summary>
        /// Down is empty, so rolling back keeps the procedure in the database.
        /// </summary>
        public override void Down()
        {
        }
    }
}
