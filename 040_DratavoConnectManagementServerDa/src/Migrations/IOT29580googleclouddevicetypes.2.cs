using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

/// <inheritdoc />
[DbContext(typeof(ApplicationDbContext))]
[Migration("20260311160719_IOT-29580-google-cloud-device-types")]
public partial class IOT29580googleclouddevicetypes : Migration
{
}
