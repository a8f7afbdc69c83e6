/*
 * Adds lockout tracking columns to SecurityUsers and removes them on rollback.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class IOT16982 : DbMigration {
        public override void Up() {
            // The defaults of 0 and false let these non-null columns be added to a table that
            // already holds rows.
            AddColumn("dbo.SecurityUsers", "FailedLoginAttempts", c => c.Int(nullable: false, defaultValue: 0));
            AddColumn("dbo.SecurityUsers", "IsLockedOut", c => c.Boolean(nullable: false, defaultValue: false));
            // Nullable with no default, so existing users get NULL here.
            AddColumn("dbo.SecurityUsers", "LockedOutUntil", c => c.DateTimeOffset(precision: 7));
        }
        
        public override void Down() {
            // Columns are dropped in the reverse order of their creation.
            DropColumn("dbo.SecurityUsers", "LockedOutUntil");
            DropColumn("dbo.SecurityUsers", "IsLockedOut");
            DropColumn("dbo.SecurityUsers", "FailedLoginAttempts");
        }
    }
}
