/*
 * An EF Core migration that swaps the ActivityTargets index on ActivityId and CreatedAt for one
 * placed on the MS_Activity_SlidingWindowPS partition scheme, keyed by CreatedAt.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20241001162034_IOT-21409-cleanup2")]
    public partial class IOT21409cleanup2 : Migration
    {
        /// <summary>
        /// The old index is dropped first. The new one uses the same key columns under a different
        /// name, aligned to the partitioning.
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
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.Sql(sqlQuery);
        }

        /// <summary>
        /// Left empty, so rolling back keeps the partitioned index.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
