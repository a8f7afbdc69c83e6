using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations;

/// <inheritdoc/>
[DbContext(typeof(ApplicationDbContext))]
[Migration("20250718175622_IOT-25979-parallel-to-seq")]
public partial class IOT25979paralleltoseq : Migration
{
}
