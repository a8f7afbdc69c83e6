using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations;
[DbContext(typeof(ApplicationDbContext))]
[Migration("20231122191726_IOT-13346")]
public partial class IOT13346 : Migration
{
 }
