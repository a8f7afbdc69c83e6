/*
 * Adds the ActivityExecutions table through an Entity Framework Core migration. Each execution row
 * links one activity to one of that activity's actions and one of its targets, and all three links
 * share the ActivityId and CreatedAt columns.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext( typeof( ApplicationDbContext ) )]
    [Migration( "20240906005716_IOT-21409-schema" )]
    public partial class IOT21409schema : Migration
    {
        protected override void Up( MigrationBuilder migrationBuilder )
        {
            migrationBuilder.CreateTable(
                name: "ActivityExecutions",
                columns: table => new
                {
                    ActivityId = table.Column<Guid>( type: "uniqueidentifier", nullable: false ),
                    Id = table.Column<long>( type: "bigint", nullable: false ),
                    CreatedAt = table.Column<long>( type: "bigint", nullable: false ),
                    ActivityActionId = table.Column<long>( type: "bigint", nullable: false ),
                    ActivityTargetId = table.Column<long>( type: "bigint", nullable: false )
                },
                constraints: table =>
                {
                    // Id is unique only within one ActivityId and CreatedAt pair, so the same Id
                    // can appear under another activity.
                    table.PrimaryKey( "PK_dbo.ActivityExecution", x => new { x.ActivityId, x.Id, x.CreatedAt } );
                    // A row with ActivityId A and CreatedAt T needs an Activities row whose Id is
                    // A and whose CreatedAt is T.
                    table.ForeignKey(
                        name: "FK_ActivityExecutions_Activities_ActivityId_CreatedAt",
                        columns: x => new { x.ActivityId, x.CreatedAt },
                        principalTable: "Activities",
                        principalColumns: new[] { "Id", "CreatedAt" },
                        principalSchema: "dbo" );
                    // Reusing ActivityId and CreatedAt here means the referenced action must
                    // belong to the same activity and carry the same CreatedAt. For example, (A,
                    // 5, T) needs an ActivityActions row (A, 5, T).
                    table.ForeignKey(
                        name: "FK_ActivityExecutions_ActivityActions_ActivityId_ActivityActionId_CreatedAt",
                        columns: x => new { x.ActivityId, x.ActivityActionId, x.CreatedAt },
                        principalTable: "ActivityActions",
                        principalColumns: new[] { "ActivityId", "Id", "CreatedAt" },
                        principalSchema: "dbo" );
                    // The same rule holds for targets, so an execution can never pair an action
                    // and a target from different activities.
                    table.ForeignKey(
                        name: "FK_ActivityExecutions_ActivityTargets_ActivityId_ActivityTargetId_CreatedAt",
                        columns: x => new { x.ActivityId, x.ActivityTargetId, x.CreatedAt },
                        principalTable: "ActivityTargets",
                        principalColumns: new[] { "ActivityId", "Id", "CreatedAt" },
                        principalSchema: "dbo" );
                } );
        }
    }
}
