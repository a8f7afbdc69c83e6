using System;
using System.Threading.Tasks;
using Xunit;

namespace Dratavo.Connect.LoggingService.Api.Tests;

public class LogLevelTests
{
    [Fact]
    public async Task LogLevelIsSetAndReadBack()
    {
        await using var host = await LoggingServiceHost.StartAsync();

        host.Client.SetSystemLogLevel("WARN");

        Assert.Equal("WARN", await host.Client.GetSystemLogLevelAsync());
        // The level is both served back by the client and saved to the database.
        Assert.Equal("WARN", host.Database.LogLevel);
    }

    [Fact]
    public async Task LevelChangedInDatabaseByAnotherInstanceIsPickedUp()
    {
        await using var host = await LoggingServiceHost.StartAsync(new TestLogDatabase { LogLevel = "INFO" });
        // Changed after start-up, so only the periodic read of the database can bring it in; 15
        // seconds allows about three polls.
        host.Database.LogLevel = "ERROR";

        // The service polls the Settings table every 5 seconds.
        var deadline = DateTime.UtcNow.AddSeconds(15);
        string level;
        while ((level = await host.Client.GetSystemLogLevelAsync()) != "ERROR" && DateTime.UtcNow < deadline)
        {
            await Task.Delay(200);
        }
        Assert.Equal("ERROR", level);
    }
}
