using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.Connect.Common;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
	/// <inheritdoc />
	[DbContext(typeof(ApplicationDbContext))]
	[Migration("20230705183216_InitialMigration")]
	public partial class InitialMigration : Migration
	{
	}
}
