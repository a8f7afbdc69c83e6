#pragma warning disable IDE0055
#pragma warning disable IDE0161
#pragma warning disable IDE1006
namespace Dratavo.Connect.ManagementServer.Database.Migrations;

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;


public partial class IOT19636 : Microsoft.EntityFrameworkCore.Migrations.Migration
{
}
#pragma warning restore IDE0161
#pragma warning restore IDE0055
#pragma warning restore IDE1006
