using System.Data.Common;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    /// <summary>
    /// Foreign key to AspNetUsers/AspNetRoles is being changed to SecurityUsers/SecurityRoles in certain tables. How do you migrate the data when the Id foreign key is being converted from nvarchar to int?
    /// One would think they could do something like select Id from SecurityUsers Where Id = UserId from ApiRefreshTokens. But EF kicks up an error because the sql column datatypes in the generated "select" don't match.
    /// So this strangely overly complex solution was constructed. The basic flow is:
    /// 1) Copy users/roles from old Identity tables into new ones. Track the old/new id mapping
    /// 2) Copy user/role mappings ditto. Also tracking old/new mapping
    /// 3) Generate raw sql to change old userId/roleIds to the new numeric ones.
    /// 3) Drop old password Identity tables
    /// 4) Change nvarchar userId/roleId foreign key datatypes to int
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("EntityFramework.Migrations", "6.1.0-30225")]
    public sealed class Identity3 : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        public override void Up()
        {
            DbConnection cn = new SqlConnection(Config.ManagementServerConnection);
            cn.Open();
            using (DbCommand cmd = new SqlCommand( @"

Declare @umap TABLE 
(
	uidstr nvarchar(256),
	uidint int
)

Declare @rmap TABLE 
(
	ridstr nvarchar(256),
	ridint int
)


-- migrate old users to new
declare @uid nvarchar(256)
DECLARE @ucur as CURSOR;
SET @ucur = CURSOR FOR
SELECT Id
 FROM AspNetUsers;
OPEN @ucur;
FETCH NEXT FROM @ucur INTO @uid;
WHILE @@FETCH_STATUS = 0
BEGIN	
	INSERT into SecurityUsers 
		select IsEnabled, FullName, Email, PasswordHash, UserName, Anonymized, IsPasswordChangeRequired, LastLogin, LastPasswordChange, Source
	From AspNetUsers
	Where Id = @uid;

	INSERT into @umap values (@uid, SCOPE_IDENTITY())

	FETCH NEXT FROM @ucur INTO @uid
END
CLOSE @ucur;
DEALLOCATE @ucur;


	-- migrate old roles to new
declare @rid nvarchar(256)
DECLARE @rcur as CURSOR;
SET @rcur = CURSOR FOR
SELECT Id
 FROM AspNetRoles;
OPEN @rcur;
FETCH NEXT FROM @rcur INTO @rid;
WHILE @@FETCH_STATUS = 0
BEGIN	
	INSERT into securityroles 
		select Name, null
	From AspNetRoles
	Where Id = @rid;

	INSERT into @rmap values (@rid, SCOPE_IDENTITY())

	FETCH NEXT FROM @rcur INTO @rid
END
CLOSE @rcur;
DEALLOCATE @rcur;


-- migrate old user/role mappings to new
DECLARE @uidint int;
DECLARE @ridint int;
DECLARE @urcur as CURSOR;
SET @urcur = CURSOR FOR
SELECT UserId, RoleId
 FROM AspNetUserRoles;
OPEN @urcur;
FETCH NEXT FROM @urcur INTO @uid, @rid;
WHILE @@FETCH_STATUS = 0
BEGIN
	SELECT @uidint = uidint from @umap where uidstr = @uid;
	SELECT @ridint = ridint from @rmap where ridstr = @rid;

	INSERT into securityuserroles (SecurityUserId, SecurityRoleId) values (@uidint, @ridint)

	FETCH NEXT FROM @urcur INTO @uid, @rid;
END
CLOSE @urcur;
DEALLOCATE @urcur;



-- change string userIds into int roleIds in various tables. Datatype is still varchar, but this will allow the column type change
update RT  
    SET 
RT.UserId = UM.uidint
From ApiRefreshTokens RT inner join @umap UM on RT.UserId = UM.uidstr

update DN  
    SET 
DN.UserId = UM.uidint
From DeviceNotes DN inner join @umap UM on DN.UserId = UM.uidstr

update GN  
    SET 
GN.UserId = UM.uidint
From GroupNotes GN inner join @umap UM on GN.UserId = UM.uidstr

update OI  
    SET 
OI.UserId = UM.uidint
From OauthInfoes OI inner join @umap UM on OI.UserId = UM.uidstr

update R  
    SET 
R.CreatedBy = UM.uidint
From Rules R inner join @umap UM on R.CreatedBy = UM.uidstr

update UDD  
    SET 
UDD.UserId = UM.uidint
From UserDeviceDisplayProperties UDD inner join @umap UM on UDD.UserId = UM.uidstr

update UPP  
    SET 
UPP.UserId = UM.uidint
From UserPreferences UPP inner join @umap UM on UPP.UserId = UM.uidstr

update DG  
    SET 
DG.UserId = UM.uidint
From DeviceGroups DG inner join @umap UM on DG.UserId = UM.uidstr

update DSF  
    SET 
DSF.UserId = UM.uidint
From DeviceStatusFlagHistories DSF inner join @umap UM on DSF.UserId = UM.uidstr
    
  
-- roleId
update RP  
    SET 
RP.RoleId = RM.ridint
From RolePermissions RP inner join @rmap RM on Rp.RoleId = RM.ridstr

" )
            ) // using
            {
                cmd.Connection = cn;
                cmd.ExecuteNonQuery();
            } // using

            AlterColumn("dbo.ApiRefreshTokens", "UserId", c => c.Int(nullable: false));
            AlterColumn("dbo.DeviceGroups", "UserId", c => c.Int());
            AlterColumn("dbo.DeviceNotes", "UserId", c => c.Int(nullable: false));
            AlterColumn("dbo.DeviceStatusFlagHistories", "UserId", c => c.Int());
            AlterColumn("dbo.Rules", "CreatedBy", c => c.Int(nullable: false));
            AlterColumn("dbo.GroupNotes", "UserId", c => c.Int(nullable: false));
            AlterColumn("dbo.OauthInfoes", "UserId", c => c.Int());
            AlterColumn("dbo.RolePermissions", "RoleId", c => c.Int(nullable: false));
            AlterColumn("dbo.UserDeviceDisplayProperties", "UserId", c => c.Int(nullable: false));
            AlterColumn("dbo.UserPreferences", "UserId", c => c.Int(nullable: false));
            CreateIndex("dbo.ApiRefreshTokens", "UserId");
            CreateIndex("dbo.DeviceGroups", "UserId");
            CreateIndex("dbo.DeviceNotes", "UserId");
            CreateIndex("dbo.DeviceStatusFlagHistories", "UserId");
            CreateIndex("dbo.Rules", "CreatedBy");
            CreateIndex("dbo.GroupNotes", "UserId");
            CreateIndex("dbo.OauthInfoes", "UserId");
            CreateIndex("dbo.RolePermissions", "RoleId");
            CreateIndex("dbo.UserDeviceDisplayProperties", "UserId");
            CreateIndex("dbo.UserPreferences", "UserId");
            AddForeignKey("dbo.ApiRefreshTokens", "UserId", "dbo.SecurityUsers", "Id", cascadeDelete: true);
            AddForeignKey("dbo.DeviceNotes", "UserId", "dbo.SecurityUsers", "Id", cascadeDelete: true);
            AddForeignKey("dbo.Rules", "CreatedBy", "dbo.SecurityUsers", "Id", cascadeDelete: true);
            AddForeignKey("dbo.GroupNotes", "UserId", "dbo.SecurityUsers", "Id", cascadeDelete: true);
            AddForeignKey("dbo.RolePermissions", "RoleId", "dbo.SecurityRoles", "Id", cascadeDelete: true);
            AddForeignKey("dbo.UserDeviceDisplayProperties", "UserId", "dbo.SecurityUsers", "Id", cascadeDelete: true);
            AddForeignKey("dbo.UserPreferences", "UserId", "dbo.SecurityUsers", "Id", cascadeDelete: true);
            AddForeignKey("dbo.DeviceGroups", "UserId", "dbo.SecurityUsers", "Id");
            AddForeignKey("dbo.DeviceStatusFlagHistories", "UserId", "dbo.SecurityUsers", "Id", cascadeDelete: true);
            AddForeignKey("dbo.OauthInfoes", "UserId", "dbo.SecurityUsers", "Id", cascadeDelete: true);
            DropTable("dbo.AspNetUsers");
            DropTable("dbo.AspNetUserClaims");
            DropTable("dbo.AspNetUserLogins");
            DropTable("dbo.AspNetUserRoles");
            DropTable("dbo.AspNetRoles");
        }
        
        public override void Down()
        {
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "201912201745250_Identity3"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return ((System.Resources.ResourceManager)Resources).GetString("Target"); }
        }

        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(Identity3));
    }
}
