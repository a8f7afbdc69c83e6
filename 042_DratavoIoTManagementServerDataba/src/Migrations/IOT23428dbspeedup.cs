using Microsoft.EntityFrameworkCore.Migrations;
   using Microsoft.EntityFrameworkCore.Infrastructure;
   
   namespace Dratavo.IoT.ManagementServer.Database.Migrations;
   
   /// <inheritdoc />
   [DbContext(typeof(ApplicationDbContext))]
   [Migration("20250214182210_IOT-23428-db-speedup")]
   public partial class IOT23428dbspeedup : Migration
   {
       /// <inheritdoc />
       protected override void Up(MigrationBuilder migrationBuilder) =>
           migrationBuilder.Sql($"CREATE INDEX IX_DeviceId_PropertyId ON DeviceStateValues (DeviceId, PropertyId)");

       /// <inheritdoc />
       protected override void Down(MigrationBuilder migrationBuilder)
       {
       }
   }
