/*
 * Schema migration that moves an agent's certificates out of four nullable columns on
 * CloudLinkAgents into a separate CloudLinkAgentCertificates table linked by agent id. Up drops
 * the old columns, then creates the new table with its key, foreign key and two indexes. Down
 * drops that table and re-adds the four columns. Neither direction copies rows between the old
 * columns and the new table.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    public partial class IOT18090 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Each of these four drops removes a column together with any certificate text stored
            // in it.
            migrationBuilder.DropColumn(
                name: "AgentEncryptionCert",
                schema: "dbo",
                table: "CloudLinkAgents");

            migrationBuilder.DropColumn(
                name: "AgentSigningCert",
                schema: "dbo",
                table: "CloudLinkAgents");

            migrationBuilder.DropColumn(
                name: "ClientEncryptionCert",
                schema: "dbo",
                table: "CloudLinkAgents");

            migrationBuilder.DropColumn(
                name: "ClientSigningCert",
                schema: "dbo",
                table: "CloudLinkAgents");

            // Id is an identity column starting at 1 and rising by 1, so the database assigns each
            // row's key. Each row can hold a signing and an encryption certificate in both Base64
            // and PEM form, all as nullable nvarchar(max).
            migrationBuilder.CreateTable(
                name: "CloudLinkAgentCertificates",
                schema: "dbo",
                columns: table => new
                {
                    Id = table.Column<int>(type: "int", nullable: false)
                        .Annotation("SqlServer:Identity", "1, 1"),
                    CloudLinkAgentId = table.Column<int>(type: "int", nullable: false),
                    EncryptionId = table.Column<string>(type: "nvarchar(450)", nullable: true),
                    IsEncryptionUnknown = table.Column<bool>(type: "bit", nullable: false),
                    UpdatedOn = table.Column<DateTimeOffset>(type: "datetimeoffset", nullable: false),
                    Base64SigningCert = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    Base64EncryptionCert = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PEMSigningCert = table.Column<string>(type: "nvarchar(max)", nullable: true),
                    PEMEncryptionCert = table.Column<string>(type: "nvarchar(max)", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CloudLinkAgentCertificates", x => x.Id);
                    // Cascade delete means that removing a CloudLinkAgents row also deletes all of
                    // its certificate rows.
                    table.ForeignKey(
                        name: "FK_CloudLinkAgentCertificates_CloudLinkAgents_CloudLinkAgentId",
                        column: x => x.CloudLinkAgentId,
                        principalSchema: "dbo",
                        principalTable: "CloudLinkAgents",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // This index on the foreign key is not unique, so one agent can own several
            // certificate rows, and lookups by agent can use the index.
            migrationBuilder.CreateIndex(
                name: "IX_CloudLinkAgentCertificates_CloudLinkAgentId",
                schema: "dbo",
                table: "CloudLinkAgentCertificates",
                column: "CloudLinkAgentId");

            // EncryptionId is nvarchar(450) because SQL Server cannot use nvarchar(max) as an
            // index key. At two bytes per character, 450 characters fit the 900-byte key limit.
            // The index is not unique and accepts nulls.
            migrationBuilder.CreateIndex(
                name: "IX_EncryptionId",
                schema: "dbo",
                table: "CloudLinkAgentCertificates",
                column: "EncryptionId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes its foreign key and both of its indexes.
            migrationBuilder.DropTable(
                name: "CloudLinkAgentCertificates",
                schema: "dbo");

            // All four columns come back as nullable nvarchar(max), so every existing agent row
            // gets null in each of them.
            migrationBuilder.AddColumn<string>(
                name: "AgentEncryptionCert",
                schema: "dbo",
                table: "CloudLinkAgents",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "AgentSigningCert",
                schema: "dbo",
                table: "CloudLinkAgents",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ClientEncryptionCert",
                schema: "dbo",
                table: "CloudLinkAgents",
                type: "nvarchar(max)",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ClientSigningCert",
                schema: "dbo",
                table: "CloudLinkAgents",
                type: "nvarchar(max)",
                nullable: true);
        }
    }
}
