/*
 * Adds a lookup table that gives each rule type number a text label, seeds it with seven fixed
 * rows and makes Rules.RuleType reference it, then undoes this in reverse order. The seed insert
 * runs before the foreign key is added so that existing Rules rows pointing at those ids pass the
 * constraint check.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    public partial class IOT25825 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
              name: "RuleTypeEnumDetails",
              schema: "dbo",
              columns: table => new
              {
                  Id = table.Column<int>(type: "int", nullable: false),
                  RuleTypeText = table.Column<string>(type: "nvarchar(max)", nullable: true)
              },
              constraints: table =>
              {
                  table.PrimaryKey("PK_dbo.RuleTypeEnumDetails", x => x.Id);
              });

            migrationBuilder.Sql(@"INSERT INTO [dbo].[RuleTypeEnumDetails] (id,ruletypetext)
                                values
                                (0,'Custom'),
                                (2,'Action'),
                                (3,'DataCollection'),
                                (4,'Enrollment'),
                                (5,'Conditional'),
                                (6,'Configuration'),
                                (7,'Compliance')
                               ");

            // With cascade, deleting a type row also deletes every Rules row that uses it.
            migrationBuilder.AddForeignKey(
                name: "FK_dbo.Rules_dbo.RuleTypeEnumDetails_RuleType",
                schema: "dbo",
                table: "Rules",
                column: "RuleType",
                principalSchema: "dbo",
                principalTable: "RuleTypeEnumDetails",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
             // The key must go first, because the lookup table cannot be dropped while Rules still
             // references it.
             migrationBuilder.DropForeignKey(
                name: "FK_dbo.Rules_dbo.RuleTypeEnumDetails_RuleType",
                table: "Rules",
                schema: "dbo");

            migrationBuilder.DropTable(
                name: "RuleTypeEnumDetails",
                schema: "dbo");
        }
    }
}
