using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Xunit;

namespace Dratavo.Connect.LoggingService.Api.Tests;

public class HealthCheckTests
{
    [Fact]
    public async Task HealthCheckReportsServiceDatabaseAndHttpsCertificate()
    {
        await using var host = await LoggingServiceHost.StartAsync();

        var (state, error) = await host.Client.GetHealthCheckStateAsync(CancellationToken.None);

        Assert.Null(error);
        Assert.True(state.Status);
        Assert.Equal(ComponentType.LoggingService, state.ComponentType);
        Assert.Equal("ls-test", state.ComponentId);
        // The only sub-component is the SQL database, and it is healthy here.
        Assert.True(Assert.Single(state.SubComponentHealthStates).Status);
        var certificate = Assert.Single(state.CertificateList);
        Assert.Equal(host.App.Services.GetRequiredService<CertificateInMemoryStorage>().HttpServerCertificateThumbprint, certificate.Thumbprint);
    }

    [Fact]
    public async Task HealthCheckReportsUnreachableDatabase()
    {
        // SizeFailure makes GetLogsSize throw, which is how an unreachable server shows up to the
        // health check.
        await using var host = await LoggingServiceHost.StartAsync(new TestLogDatabase { SizeFailure = new InvalidOperationException("server not found") });

        var (state, _) = await host.Client.GetHealthCheckStateAsync(CancellationToken.None);

        var sql = Assert.Single(state.SubComponentHealthStates);
        Assert.False(sql.Status);
        Assert.Equal(ComponentType.SQL, sql.ComponentType);
        // The message joins GetLoggableString ("test-sql") and the exception text.
        Assert.Equal("Failed to connect to Database at test-sql : server not found", sql.ErrorMessage);
    }
}
