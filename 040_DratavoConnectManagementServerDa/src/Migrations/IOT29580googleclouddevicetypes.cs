/*
 * Entity Framework Core migration that seeds one configuration row, keyed
 * googleCloudPubSubActionAllowedDeviceTypes, into the ApplicationConfigs table. The row's value is
 * the list of device type names allowed for a Google Cloud Pub/Sub action. Up runs a single raw
 * SQL statement. Down is empty, so rolling this migration back leaves the row in place.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260311160719_IOT-29580-google-cloud-device-types")]
    public partial class IOT29580googleclouddevicetypes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The IF NOT EXISTS guard keeps any existing row with this key, whatever its value, so
            // running this never overwrites or duplicates it. The value is one string of names
            // separated by a comma and a space, so code that reads it must split on that
            // separator. Passing suppressTransaction: false keeps the statement inside the
            // migration's transaction.
            migrationBuilder.Sql($@"IF NOT EXISTS (SELECT * FROM [dbo].[ApplicationConfigs] WHERE [Key] = 'googleCloudPubSubActionAllowedDeviceTypes')
BEGIN
  INSERT INTO [dbo].[ApplicationConfigs]([Key],[Value])
  VALUES ('googleCloudPubSubActionAllowedDeviceTypes', 'Zebra-Printer-ZD401, Zebra-Printer-ZD401-V2, Zebra-Printer-ZD401-V3, Zebra-Printer-ZD401-V4, Zebra-Printer-ZD501, Zebra-Printer-ZD501-V2, Zebra-Printer-ZD501-V3, Zebra-Printer-ZD501-V4, Zebra-Printer-ZD601, Zebra-Printer-ZD601-V2, Zebra-Printer-ZD601-V3, Zebra-Printer-ZD601-V4, Zebra-Printer-ZE501, Zebra-Printer-ZE501-V2, Zebra-Printer-ZE501-V3, Zebra-Printer-ZE501-V4, Zebra-Printer-ZQ320, Zebra-Printer-ZQ320-Plus, Zebra-Printer-ZQ320-Plus-V2, Zebra-Printer-ZQ320-Plus-V3, Zebra-Printer-ZQ320-Plus-V4, Zebra-Printer-ZQ320-V2, Zebra-Printer-ZQ320-V3, Zebra-Printer-ZQ501, Zebra-Printer-ZQ501-V2, Zebra-Printer-ZQ501-V3, Zebra-Printer-ZQ501-V4, Zebra-Printer-ZQ600, Zebra-Printer-ZQ600-Plus, Zebra-Printer-ZQ600-Plus-V2, Zebra-Printer-ZQ600-Plus-V3, Zebra-Printer-ZQ600-Plus-V4, Zebra-Printer-ZQ600-V2, Zebra-Printer-ZQ600-V3, Zebra-Printer-ZR328, Zebra-Printer-ZR328-V2, Zebra-Printer-ZR328-V3, Zebra-Printer-ZR658, Zebra-Printer-ZR658-V2, Zebra-Printer-ZR658-V3, Zebra-Printer-ZT231, Zebra-Printer-ZT231-V2, Zebra-Printer-ZT231-V3, Zebra-Printer-ZT231-V4, Zebra-Printer-ZT401, Zebra-Printer-ZT401-V2, Zebra-Printer-ZT401-V3, Zebra-Printer-ZT401-V4, Zebra-Printer-ZT600, Zebra-Printer-ZT600-V2, Zebra-Printer-ZT600-V3, Zebra-Printer-ZT600-V4')
END", suppressTransaction: false);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
