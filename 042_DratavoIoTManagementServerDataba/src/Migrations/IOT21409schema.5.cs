/*
 * Defines an EF Core migration whose Up step creates the ActivityArtefacts table on SQL Server.
 * Each row is keyed by its activity, its own id and its creation time. It links back to its
 * activity and optionally to an action, execution or target of that activity. Every link reuses
 * ActivityId and CreatedAt, so an artefact can only reference rows with the same activity id and
 * the same timestamp.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable
#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace Dratavo.IoT.ManagementServer.Database.Migrations;

/// <inheritdoc />
public partial class IOT21409schema : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.CreateTable(
            name: "ActivityArtefacts",
            columns: table => new
            {
                ActivityId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                CreatedAt = table.Column<DateTimeOffset>(type: "datetimeoffset(7)", nullable: false),
                ActivityExecutionId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                ActivityActionId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                ActivityTargetId = table.Column<Guid>(type: "uniqueidentifier", nullable: true),
                ActivityInitiatorId = table.Column<Guid>(type: "uniqueidentifier", nullable: true)
            },
            constraints: table =>
            {
                // CreatedAt is part of the key, so two rows with the same ActivityId and Id but
                // different CreatedAt values are distinct artefacts.
                table.PrimaryKey("PK_dbo.ActivityArtefact", x => new { x.ActivityId, x.Id, x.CreatedAt });
                // Both columns are non-nullable, so this link is always checked: every artefact
                // needs an Activities row whose Id equals ActivityId and whose CreatedAt matches.
                table.ForeignKey(
                    name: "FK_ActivityArtefacts_Activities_ActivityId_CreatedAt",
                    columns: x => new { x.ActivityId, x.CreatedAt },
                    principalSchema: "dbo",
                    principalTable: "Activities",
                    principalColumns: new[] { "Id", "CreatedAt" });
                // ActivityActionId is nullable, and SQL Server does not check a composite foreign
                // key while any of its columns is NULL, so an artefact without an action is
                // accepted.
                table.ForeignKey(
                    name: "FK_ActivityArtefacts_ActivityActions_ActivityId_ActivityActionId_CreatedAt",
                    columns: x => new { x.ActivityId, x.ActivityActionId, x.CreatedAt },
                    principalSchema: "dbo",
                    principalTable: "ActivityActions",
                    principalColumns: new[] { "ActivityId", "Id", "CreatedAt" });
                // Same optional pattern as the action link: checked only when ActivityExecutionId
                // is set.
                table.ForeignKey(
                    name: "FK_ActivityArtefacts_ActivityExecutions_ActivityId_ActivityExecutionId_CreatedAt",
                    columns: x => new { x.ActivityId, x.ActivityExecutionId, x.CreatedAt },
                    principalSchema: "dbo",
                    principalTable: "ActivityExecutions",
                    principalColumns: new[] { "ActivityId", "Id", "CreatedAt" });
                // This key has no nullable column, so it is always enforced. SQL Server requires
                // the referenced pair to be a primary or unique key, which allows at most one
                // ActivityInitiators row per activity and timestamp.
                table.ForeignKey(
                    name: "FK_ActivityArtefacts_ActivityInitiators_ActivityId_CreatedAt",
                    columns: x => new { x.ActivityId, x.CreatedAt },
                    principalSchema: "dbo",
                    principalTable: "ActivityInitiators",
                    principalColumns: new[] { "ActivityId", "CreatedAt" });
                // Optional like the action and execution links: checked only when ActivityTargetId
                // is set.
                table.ForeignKey(
                    name: "FK_ActivityArtefacts_ActivityTargets_ActivityId_ActivityTargetId_CreatedAt",
                    columns: x => new { x.ActivityId, x.ActivityTargetId, x.CreatedAt },
                    principalSchema: "dbo",
                    principalTable: "ActivityTargets",
                    principalColumns: new[] { "ActivityId", "Id", "CreatedAt" });
            }
        );
    }
}
