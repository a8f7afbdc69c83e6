namespace Dratavo.Connect.ManagementServer.Database.Migrations;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

/// <inheritdoc />
public partial class IOT19665 : Migration
{
}
