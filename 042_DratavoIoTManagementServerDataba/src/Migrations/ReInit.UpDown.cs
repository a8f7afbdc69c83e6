/*
 * Entity Framework migration that sets up the account licensing, application flow and account
 * configuration tables in one step. Up declares each table with CreateTable, giving its columns
 * through the column builder and its key through PrimaryKey. The tables are created in order, and
 * none references another, because no foreign keys or indexes are declared. AccountId columns
 * therefore link rows to accounts by value only.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    public sealed partial class ReInit : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Runs when the migration is applied. Each CreateTable call adds one table, so all five
        /// exist afterwards.
        /// </summary>
        public override void Up()
        {
            // The identity Id key lets one account hold many entries. InformationCode is capped at
            // 100 characters. String columns without maxLength are unbounded.
            CreateTable(
                "Dratavo.IoT.AccountLicenseInformationEntry",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        AccountId = c.Int(nullable: false),
                        InformationCode = c.String(maxLength: 100),
                        InformationData = c.String(),
                        InformationDescription = c.String(),
                        OverdueCount = c.Int(nullable: false),
                        DueCount = c.Int(nullable: false),
                        AccountLicenseAssignments = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Keyed by AccountId with no identity, so there is at most one row per account, and
            // the caller must supply the key. Every timestamp is a non-null DateTimeOffset with
            // precision 7, so an insert must set all seven.
            CreateTable(
                "Dratavo.IoT.AccountLicenseInformation",
                c => new
                    {
                        AccountId = c.Int(nullable: false),
                        IsEntitlementsLockedout = c.Boolean(nullable: false),
                        NextCheckDue = c.DateTimeOffset(nullable: false, precision: 7),
                        NextFlowDate = c.DateTimeOffset(nullable: false, precision: 7),
                        LastUpdate = c.DateTimeOffset(nullable: false, precision: 7),
                        LastSuccessfulUpdate = c.DateTimeOffset(nullable: false, precision: 7),
                        LastCheckUpdate = c.DateTimeOffset(nullable: false, precision: 7),
                        LastCheckQuery = c.DateTimeOffset(nullable: false, precision: 7),
                        LastCheckSuccess = c.DateTimeOffset(nullable: false, precision: 7),
                        LastCheckResult = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.AccountId);
            
            // Like the entry table, this uses an identity Id, so an account can have many rows.
            // EpilogName is capped at 100 characters and every counter is a non-null int.
            CreateTable(
                "Dratavo.IoT.AccountLicenseInformationMap",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        AccountId = c.Int(nullable: false),
                        EpilogName = c.String(maxLength: 100),
                        EntitlementTestResult = c.Int(nullable: false),
                        UnderTest = c.Int(nullable: false),
                        OverDue = c.Int(nullable: false),
                        Due = c.Int(nullable: false),
                        Used = c.Int(nullable: false),
                        Note = c.String(),
                    })
                .PrimaryKey(t => t.Id);
            
            // A flow's definition is kept as JsonData text beside JsonSHA. ApplicationId is a
            // non-null Guid, and AccountId ties the flow to an account.
            CreateTable(
                "Dratavo.IoT.ApplicationFlow",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        ApplicationName = c.String(),
                        ApplicationType = c.String(),
                        ApplicationVersion = c.String(),
                        ApplicationId = c.Guid(nullable: false),
                        DisplayName = c.String(),
                        Description = c.String(),
                        CreatedAt = c.DateTimeOffset(nullable: false, precision: 7),
                        CreatedBy = c.String(),
                        JsonData = c.String(),
                        JsonSHA = c.String(),
                        FlowProfileInfo = c.String(),
                        AccountId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id);
            
            // Holds Name and Value pairs per account. Name is capped at 128 characters, FileName
            // at 256, and Value is unbounded.
            CreateTable(
                "Dratavo.IoT.AccountConfiguration",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        AccountId = c.Int(nullable: false),
                        Name = c.String(maxLength: 128),
                        Value = c.String(),
                        FileName = c.String(maxLength: 256),
                    })
                .PrimaryKey(t => t.Id);
            
        }
        
        /// <summary>
        /// Runs when the migration is reverted, and it issues no operations.
        /// </summary>
        public override void Down()
        {
        }
    }
}
