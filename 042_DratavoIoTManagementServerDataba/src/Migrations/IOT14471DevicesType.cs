/*
 * Creates the user-defined table type DevicesUpdateDataType with one column per device field. Only
 * Id, ProtocolId, Approved, Deleted, DiscoverDate, Status, ConnectionStatus and ComplianceStatus
 * are NOT NULL.
 */
namespace Dratavo.IoT.ManagementServer.Database.Migrations {
    using System.Data.Entity.Migrations;
    
    public sealed partial class IOT14471DevicesType : DbMigration
    {
        public override void Up()
        {
            Sql(@"
CREATE TYPE [dbo].[DevicesUpdateDataType] AS TABLE(
	[Id] [int] NOT NULL,
	[Name] [nvarchar](150) NULL,
	[Description] [nvarchar](max) NULL,
	[DeviceTypeId] [int] NULL,
	[ProtocolAdapterId] [int] NULL,
	[ProtocolId] [int] NOT NULL,
	[ProtocolInstanceId] [int] NULL,
	[InternalId] [nvarchar](100) NULL,
	[Approved] [bit] NOT NULL,
	[Deleted] [bit] NOT NULL,
	[ApprovalDate] [datetimeoffset](7) NULL,
	[LastUpdate] [datetimeoffset](7) NULL,
	[DiscoverDate] [datetimeoffset](7) NOT NULL,
	[Status] [int] NOT NULL,
	[Fingerprint] [nvarchar](256) NULL,
	[ActiveIpAddress] [nvarchar](50) NULL,
	[LastSeenTime] [datetimeoffset](7) NULL,
	[ConnectionStatus] [int] NOT NULL,
	[LastConnectionCheckTime] [datetimeoffset](7) NULL,
	[LastConnectionUpdateTime] [datetimeoffset](7) NULL,
	[RemoteControlPaId] [int] NULL,
	[ComplianceStatus] [int] NOT NULL
)");
        }
        
        /// <summary>
        /// Down is empty, so the type stays after a rollback, and a later Up would fail because
        /// CREATE TYPE finds it already exists.
        /// </summary>
        public override void Down() { }
    }
}
