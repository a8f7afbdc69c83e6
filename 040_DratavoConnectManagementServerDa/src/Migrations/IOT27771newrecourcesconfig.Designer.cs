#pragma warning disable IDE0300
namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
  using Database;
  using global::Microsoft.EntityFrameworkCore;
  using global::Microsoft.EntityFrameworkCore.Infrastructure;
  using global::Microsoft.EntityFrameworkCore.Metadata;
  using global::Microsoft.EntityFrameworkCore.Migrations;

  [DbContext(typeof(ApplicationDbContext))]
  [Migration("20250925183552_IOT-27771-new-recources-config")]
  public partial class IOT27771newrecourcesconfig : Migration
  {
  }
}
