using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;
using Dratavo.Connect.ManagementServer.OwinMiddleware;
using Dratavo.Connect.ManagementServer.Services.Database.Licensing;
using Dratavo.Connect.ManagementServer.WebEntities;
using Xunit;

namespace Dratavo.Connect.ManagementServer.Tests;

public class LicenseCheckMiddlewareTests
{
    /// <summary>An empty database of the program's own context, in SQLite memory (no SQL Server here).</summary>
    private sealed class InMemoryContextFactory : IMsDbContextFactory
    {
        /// <summary>
        /// Kept open for the factory's lifetime, because the memory database is dropped when the
        /// connection closes.
        /// </summary>
        private readonly SqliteConnection connection = new("DataSource=:memory:");

        public InMemoryContextFactory()
        {
            connection.Open();
            using var context = CreateNewApplicationDbContext();
            // Only the licence table: the rest of the model is written for SQL Server.
            var table = context.Model.FindEntityType(typeof(License))!.GetTableName();
            // The generated script is split into statements, and the one creating the licence
            // table is picked.
            var create = context.Database.GenerateCreateScript().Split(';').Single(c => c.Trim().StartsWith($"CREATE TABLE \"{table}\""));
            // SQLite rejects the SQL Server length "(max)" in column types.
            context.Database.ExecuteSqlRaw(create.Replace("(max)", ""));
        }

        public ApplicationDbContext CreateNewApplicationDbContext() =>
            new(new DbContextOptionsBuilder<ApplicationDbContext>().UseSqlite(connection).Options, false);

        /// <summary>
        /// The remote connection string is ignored; every context uses the same memory database.
        /// </summary>
        public ApplicationDbContext CreateNewApplicationDbContextForRemoteDb(string remoteConnectionString, bool isReadOnly) =>
            CreateNewApplicationDbContext();
    }

    private static async Task<HttpClient> StartAsync()
    {
        // Each test builds its own host and so starts with an empty licence table.
        var host = await new HostBuilder().ConfigureWebHost(web => web.UseTestServer()
            .ConfigureServices(s => s.AddSingleton<IMsDbContextFactory>(new InMemoryContextFactory())
                .AddSingleton<ILicenseDatabaseService, LicenseDatabaseService>())
            .Configure(app =>
            {
                app.UseMiddleware<LicenseCheckMiddleware>();
                // The terminal handler writes "reached", so a request the middleware let through
                // can be told apart.
                app.Run(c => c.Response.WriteAsync("reached"));
            })).StartAsync();
        return host.GetTestClient();
    }

    [Fact]
    public async Task ApiAnswers402WithoutAnEnabledLicense()
    {
        var client = await StartAsync();

        var response = await client.GetAsync("/api/devices");

        Assert.Equal(HttpStatusCode.PaymentRequired, response.StatusCode);
        // The body carries the numeric error code.
        Assert.Contains(((int)ErrorCode.NoEnabledLicense).ToString(), await response.Content.ReadAsStringAsync());
    }

    [Theory]
    [InlineData("/api/docs/index.html")]
    [InlineData("/api/license/enabled")]
    [InlineData("/api/System/version")]
    [InlineData("/token")]
    [InlineData("/index.html")]
    public async Task ExemptPathsPassWithoutALicense(string path)
    {
        var client = await StartAsync();

        var response = await client.GetAsync(path);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("reached", await response.Content.ReadAsStringAsync());
    }
}
