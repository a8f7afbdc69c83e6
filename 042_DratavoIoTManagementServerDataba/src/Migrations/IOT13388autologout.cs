/*
 * Adds a required login timeout in minutes to API clients, then raises it for one client; Down
 * drops the column.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System.Data.Entity.Migrations;

    public partial class IOT13388autologout : DbMigration
    {
        public override void Up()
        {
            int loginTimeoutInMinDefaultValue = 480;
            string frontEndApiClientDescription = "Front End";

            AddColumn("dbo.ApiClients", "LoginTimeoutInMin", c => c.Int(nullable: false, defaultValue: 0));
            // Both constants are inlined into the SQL text; a client described as Front End gets
            // 480, while all others keep the default 0.
            Sql($@"
IF EXISTS (SELECT * FROM dbo.ApiClients where Description = '{frontEndApiClientDescription}') BEGIN
    UPDATE dbo.ApiClients SET LoginTimeoutInMin = {loginTimeoutInMinDefaultValue} WHERE Description = '{frontEndApiClientDescription}'
END
            ");
        }

        public override void Down()
        {
            DropColumn("dbo.ApiClients", "LoginTimeoutInMin");
        }
    }
}
