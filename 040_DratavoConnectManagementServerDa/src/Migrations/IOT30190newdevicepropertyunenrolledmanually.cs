/*
 * Adds a non-nullable bit column, UnenrolledManually, to dbo.Devices and rebuilds the
 * DevicesUpdateDataType table type so that it carries the same field as its last column. Up adds
 * the column first and then replaces the type. Down does the reverse: it rebuilds the type without
 * the field and then drops the column. Both directions replace the type by dropping it and
 * creating it again, so the whole column list is repeated in each SQL block.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260624211359_IOT-30190-new-deviceproperty-unenrolledmanually")]
    public partial class IOT30190newdevicepropertyunenrolledmanually : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is NOT NULL, SQL Server needs a default to fill rows that already
            // exist. With defaultValue true, every existing device reads as unenrolled manually
            // after the upgrade. Inserts that leave the column out also get true.
            migrationBuilder.AddColumn<bool>(
                name: "UnenrolledManually",
                schema: "dbo",
                table: "Devices",
                type: "bit",
                nullable: false,
                defaultValue: true);

            // A table type cannot be altered in place, so it is dropped and created again with the
            // extra UnenrolledManually column at the end. The GO line separates the DROP and
            // CREATE statements into two batches. DROP TYPE fails while any procedure or other
            // object still references the type, so such objects must be removed first.
            migrationBuilder.Sql(
                """
                    DROP TYPE [dbo].[DevicesUpdateDataType]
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
                        [NewFirmwareAvailable] [bit] NOT NULL,
                        [UnenrolledManually] [bit] NOT NULL
                    )
                """);

        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // This restores the type's earlier shape, which is the same list as in Up minus
            // UnenrolledManually. It is subject to the same rule about objects that still
            // reference the type.
            migrationBuilder.Sql(
                """
                    DROP TYPE [dbo].[DevicesUpdateDataType]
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
                    )
                """);

            // Dropping the column discards every stored UnenrolledManually value. Running Up again
            // does not bring them back; it resets every row to the default of true.
            migrationBuilder.DropColumn(
                name: "UnenrolledManually",
                schema: "dbo",
                table: "Devices");
        }
    }
}
