/*
 * Migration that opens its own application database context, loads the stored email server
 * settings JSON, sets EnableSsl to true when the authentication type is Office365, and saves the
 * JSON back.
 */
using System.Linq;
using System.Text.Json;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240530183542_IOT-20648")]
    public partial class IOT20648 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            UpdateSslForModernAuthentication(migrationBuilder);
        }

        private void UpdateSslForModernAuthentication(MigrationBuilder migrationBuilder)
        {
            var dbContextFactory = new DbContextFactory();
            // Reads and writes go through this separate context and its SaveChanges, not through
            // migration operations on migrationBuilder.
            var dbContext = dbContextFactory.CreateNewApplicationDbContext();
            var row = dbContext.Settings.FirstOrDefault(x => x.Name == nameof(EmailServerConfig));
            // No stored email settings means nothing to update.
            if( row == null ) return;
            var storedEmailServerConfig = JsonSerializer.Deserialize<EmailServerConfig>(row.Json);
            // Modern (OAuth) authentication is the member named Office365 (value 2) in the email library.
            if( storedEmailServerConfig.AuthenticationType == Email.EmailAuthenticationType.Office365 )
            {
                storedEmailServerConfig.EnableSsl = true;
            }
            // The JSON is rewritten even when the authentication type is not Office365.
            var updatedJson = JsonSerializer.Serialize(storedEmailServerConfig);
            row.Json = updatedJson;
            dbContext.SaveChanges();
        }

        /// <summary>
        /// Left empty, so rolling back keeps EnableSsl as set.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
        }
    }
}
