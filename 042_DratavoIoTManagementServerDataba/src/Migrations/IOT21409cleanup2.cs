/*
 * Entity Framework Core migration that swaps the ActivityTargets index on ActivityId and CreatedAt
 * for an index on the same columns built on a partition scheme keyed by CreatedAt, using raw SQL.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20241001162034_IOT-21409-cleanup2")]
    public partial class IOT21409cleanup2 : Migration
    {
        /// <summary>
        /// The old index is dropped before the new one is created, and the new index is placed on
        /// the MS_Activity_SlidingWindowPS partition scheme by CreatedAt, so that scheme must
        /// already exist.
        /// </summary>
        private const string sqlQuery = @"
DROP INDEX [dbo].[ActivityTargets].[IX_ActivityTargets_ActivityId_CreatedAt]
CREATE NONCLUSTERED INDEX [IX_ActivityTargets_ActivityId_CreatedAt_Partition] ON [dbo].[ActivityTargets]
(
	[ActivityId] ASC,
	[CreatedAt] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, SORT_IN_TEMPDB = OFF, DROP_EXISTING = OFF, ONLINE = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) 
ON MS_Activity_SlidingWindowPS([CreatedAt])
";

        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Runs the whole script as one Sql operation; if the old index is absent, DROP INDEX
            // fails.
            migrationBuilder.Sql(sqlQuery);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
