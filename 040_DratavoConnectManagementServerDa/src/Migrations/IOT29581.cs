/*
 * Seeds a Settings row named GoogleCloudPubSubConfig with JSON that sets enabled to false when the
 * database is upgraded, while Down changes nothing.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260128151535_IOT-29581")]
    public partial class IOT29581 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The IF NOT EXISTS guard leaves an existing row and its JSON untouched, so a database
            // that already has this name gets no second row.
            migrationBuilder.Sql("IF NOT EXISTS (SELECT * FROM [dbo].[Settings] WHERE [Name] = 'GoogleCloudPubSubConfig') BEGIN\r\n  INSERT INTO [dbo].[Settings]([Name],[Json])\r\n  VALUES ('GoogleCloudPubSubConfig', '{\"enabled\":false}')\r\nEND");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }
    }
}
