/*
 * Adds a non-nullable NewFirmwareAvailable flag to dbo.Devices and rebuilds the SQL Server table
 * type DevicesUpdateDataType so that it carries the same flag. Down removes the column and
 * restores the type without it. Up and Down each change the column first and then drop and
 * recreate the type.
 */
#nullable disable

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240819211511_IOT-12410")]
    public partial class IOT12410 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is NOT NULL, so the default of false fills every existing row. A device
            // present before the migration reads 0 afterwards until something sets it.
            migrationBuilder.AddColumn<bool>(
                name: "NewFirmwareAvailable",
                schema: "dbo",
                table: "Devices",
                type: "bit",
                nullable: false,
                defaultValue: false);

            // SQL Server cannot alter a table type, so it is dropped and recreated with
            // NewFirmwareAvailable appended as the last NOT NULL column. Any table-valued
            // parameter built from this type must then supply a value for it. The GO line
            // separates the two statements into batches, because CREATE TYPE must start its own
            // batch. DROP TYPE only succeeds if no other database object still references the
            // type.
            migrationBuilder.Sql(
                @"    DROP TYPE [dbo].[DevicesUpdateDataType]
    GO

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
    	[ComplianceStatus] [int] NOT NULL,
    	[NewFirmwareAvailable] [bit] NOT NULL
    )");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards all stored flag values. Running Up again restores the
            // column with every row set to false.
            migrationBuilder.DropColumn(
                name: "NewFirmwareAvailable",
                schema: "dbo",
                table: "Devices");

            // The table type is dropped and created again without NewFirmwareAvailable so that
            // callers of the previous schema can pass it.
            migrationBuilder.Sql(
                @"    DROP TYPE [dbo].[DevicesUpdateDataType]
    GO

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
    }
}
