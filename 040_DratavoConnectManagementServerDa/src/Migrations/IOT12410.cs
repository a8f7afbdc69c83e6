/*
 * Adds a non-null NewFirmwareAvailable bit column to dbo.Devices and rebuilds the
 * dbo.DevicesUpdateDataType table type so that it ends with the same column. Down removes the
 * column and rebuilds the type without it. Both methods drop the type and then create it again in
 * one script, so the type is missing between the two statements.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Data.SqlClient;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240819211511_IOT-12410")]
    public partial class IOT12410 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get the default of false, which a NOT NULL column needs when it is
            // added to a table that already holds data.
            migrationBuilder.AddColumn<bool>(
                name: "NewFirmwareAvailable",
                table: "Devices",
                type: "bit",
                schema: "dbo",
                nullable: false,
                defaultValue: false);

            // SQL Server cannot alter a table type, so the type is dropped and created again. The
            // drop fails while any procedure parameter still uses the type. The new column comes
            // last, so code that fills the type by column position must put the flag last.
            migrationBuilder.Sql(
                   $@"    DROP TYPE [dbo].[DevicesUpdateDataType]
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
    )", suppressTransaction: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards every stored flag value. Running Up again sets all rows
            // back to false.
            migrationBuilder.DropColumn(
                name: "NewFirmwareAvailable",
                table: "Devices",
                schema: "dbo");

            // The table type is recreated without the flag so its columns match the table again.
            migrationBuilder.Sql(
                   $@"    DROP TYPE [dbo].[DevicesUpdateDataType]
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
    )", suppressTransaction: false);
        }
    }
}
