using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Dratavo.IoT.ManagementServer.Database;

#nullable disable

namespace Dratavo.IoT.ManagementServer.Database.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20240530183542_IOT-20648")]
    public partial class IOT20648 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            UpdateSslForModernAuthentication(migrationBuilder);
        }

        /// <summary>
        /// Enables SSL when modern authentication is enabled.
        /// </summary>
        /// <param name="migrationBuilder">Migration builder instance.</param>
        private void UpdateSslForModernAuthentication(MigrationBuilder migrationBuilder)
        {
            var ctx = new DbContextFactory();
            ApplicationDbContext dbContext = ctx.CreateNewApplicationDbContext();
            var emailSetting = dbContext.Settings.FirstOrDefault(x => x.Name == "EmailServerConfig");
            if (emailSetting != default)
            {
                var emailConfiguration = System.Text.Json.JsonSerializer.Deserialize<Dratavo.IoT.ManagementServer.DataStructures.Settings.EmailServerConfig>(emailSetting.Json);
                if (emailConfiguration.AuthenticationType == Dratavo.IoT.Email.EmailAuthenticationType.Oauth2)
                {
                    emailConfiguration.EnableSsl = true;
                }
                string json = System.Text.Json.JsonSerializer.Serialize(emailConfiguration);
                emailSetting.Json = json;
                dbContext.SaveChanges();
            }
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // No downgrade supported.
        }
    }
}
