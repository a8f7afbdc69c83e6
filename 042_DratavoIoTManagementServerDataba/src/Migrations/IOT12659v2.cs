/*
 * Removes the msWebBindURL row from ApplicationConfigs if it is present. Down is empty, so rolling
 * back does not restore the deleted row.
 */
using System.Data.Entity.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    public partial class IOT12659v2 : DbMigration {
        public override void Up() {
            // The IF EXISTS guard leaves a database without that key untouched.
            Sql(@"
                IF EXISTS(SELECT TOP(1) [Key] FROM [ApplicationConfigs] WHERE [Key] = 'msWebBindURL') BEGIN
	                DELETE FROM [ApplicationConfigs] WHERE [Key] = 'msWebBindURL'
                END");
        }
        
        public override void Down() {
        }
    }
}
