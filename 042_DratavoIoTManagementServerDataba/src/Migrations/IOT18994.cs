/*
 * Rewrites each device type's stored JSON property profile in place, stripping "$id" entries with
 * a regex and saving through a separately created context rather than the migration builder.
 */
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.IoT.Common.RegularExpressions;

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20231218185115_IOT-18994")]
    public partial class IOT18994 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            var dbContextFactory = new DbContextFactory();
            var dbContext = dbContextFactory.Create();

            // Matches "$id" plus the next two quote-terminated runs and an optional comma, so
            // {"$id":"1","a":2} becomes {"a":2}.
            var r = new Regex("(\\\"\\$id\\\"(((.*?)\\\"){2}),?)", RegexOptions.IgnorePatternWhitespace, RegexMatchTimeout.Default);
            foreach (var dt in dbContext.DeviceTypes)
            {
                // Skips null and empty profiles, so Replace never receives null.
                if (!string.IsNullOrEmpty(dt.StoredPropertyJsonProfile))
                {
                    var notEmpty = r.Replace(dt.StoredPropertyJsonProfile, string.Empty);
                    dt.StoredPropertyJsonProfile = notEmpty;
                }
            }

            dbContext.SaveChanges();
        }

        /// <summary>
        /// Reverting restores no removed ids.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
