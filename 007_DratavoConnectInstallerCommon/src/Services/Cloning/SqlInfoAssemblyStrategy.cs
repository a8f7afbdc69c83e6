/*
 * Records SQL Server facts in the manifest when the MS database is available: the machine name and
 * configured host, then version, edition, global properties and login roles from the master
 * connection.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.Definitions;

namespace Dratavo.Connect.Installer.Common.Services.Cloning;

/// <inheritdoc />
internal class SqlInfoAssemblyStrategy : BaseInfoAssemblyStrategy
{
    /// <inheritdoc />
    public override string Name => "SQL Server";

    /// <inheritdoc />
    public override async Task ExecuteAsync()
    {
        if (!Context.MsDbAvailable)
        {
            Log.Information("Skipping getting SQL Server info");
            return;
        }

        Context.StatusUpdate("Gathering information from Databases...", NotificationTypeId.Information);

        // This is the name of the machine running this code, not one read from SQL Server.
        Manifest.SqlInfo.SqlMachineName = Environment.MachineName;
        Manifest.SqlInfo.SqlHost = Context.InstallerConfigs.SQLServerHost;

        // Any failure is logged as a warning and not rethrown, so fields assigned before the
        // failure stay in the manifest.
        try
        {
            var versions = await Retry.DoAsync(() => SQLHelper.QuerySqlServerInfoAsync(Context.MasterConnStr),
                Context.RetryInterval, 3);
            // A null result leaves SqlVersion and SqlEdition unchanged.
            if (versions != null)
            {
                Manifest.SqlInfo.SqlVersion = versions.Value.sqlVersion;
                Manifest.SqlInfo.SqlEdition = versions.Value.sqlEdition;
            }

            Manifest.SqlInfo.Properties =
                await Retry.DoAsync(() => SQLHelper.QuerySqlServerGlobalPropertiesAsync(Context.MasterConnStr),
                    Context.RetryInterval, 3);
            Manifest.SqlInfo.SqlUserToRoles =
                await Retry.DoAsync(() => SQLHelper.QuerySqlLoginsRolesAsync(Context.MasterConnStr),
                    Context.RetryInterval, 3);
        }
        catch (Exception e)
        {
            // The inner exception's message is preferred when one exists.
            Log.Warning("Failed to collect SQL Server information from 'master' db: {InnerExceptionMessage}", e.InnerException?.Message ?? e.Message);
        }
    }
}
