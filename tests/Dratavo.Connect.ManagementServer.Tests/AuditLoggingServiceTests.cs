/*
 * Checks that importing a directory user writes an audit record whose target is the directory
 * connection and not the user. A fake audit database captures the targets handed to it, and a real
 * log processor, enabled by its config, passes the entry on to that database. The test waits on a
 * completion source because the write arrives on another path than the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.Connect.ManagementServer.DataStructures.AuditLogging;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories;
using Dratavo.Connect.ManagementServer.Services;
using Dratavo.Connect.ManagementServer.Services.Database.AuditLogging;
using Dratavo.Connect.ManagementServer.Services.OAuthHelpers;
using Dratavo.Connect.ManagementServer.Utilities;
using Xunit;
using static Dratavo.Connect.ManagementServer.Tests.DataReportingAccessControlTests;

namespace Dratavo.Connect.ManagementServer.Tests;

public class AuditLoggingServiceTests
{
    [Fact]
    public async Task AUserImportedOverADirectoryConnectionIsLoggedAgainstThatConnection()
    {
        // The audit database is SQL Server; the insert it would receive is caught here.
        var written = new TaskCompletionSource<AuditTarget[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Every database call completes the task with its second argument as the targets;
        // TrySetResult ignores later calls instead of throwing, so only the first write counts.
        var database = Fake<IAuditLoggingDatabaseService>.Create((method, args) =>
        {
            written.TrySetResult(((IEnumerable<AuditTarget>)args[1]!).ToArray());
            return Task.CompletedTask;
        });
        using var processor = new AuditLogProcessorService(database);
        processor.Initialize(new AuditLogConfig { Enabled = true });
        var executionContext = new ExecutionContextService();
        executionContext.DefineExecutionContext(new ExecutionContext { User = new TokenUser(1, true, 3600) });
        var service = new AuditLoggingService(processor, database, executionContext, null!, null!, null!);

        service.LdapUserImported(new SecurityUser { Id = 42, UserName = "jdoe" }, new LdapConnectionConfiguration { Id = 3, Name = "corp" });

        // The ten-second bound makes the test fail rather than hang if no write ever arrives.
        var targets = await written.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // Exactly one target is expected: connection id 3 typed as an LDAP connection, while the
        // imported user 42 appears nowhere.
        Assert.Equal(new[] { new AuditTarget(3, AuditTargetType.LdapConnection) }, targets);
    }
}
