/*
 * Records SQL Server details in the manifest, but only when the MS database is reachable. The
 * machine and host names come from the environment and the installer config. Version, edition,
 * global properties and login roles are queried from the master database with retry.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Cloning;
namespace Dratavo.IoT.Installer.Common.Services.Cloning;

internal class SqlInfoAssemblyStrategy : BaseInfoAssemblyStrategy
{
    public override string Name => "SQL Server";

    public override async Task ExecuteAsync()
    {
        if (!Context.MsDbAvailable)
        {
            Log.Information("Skipping getting SQL Server info");
            return;
        }

        Context.StatusUpdate("Gathering information from Databases...", NotificationTypeId.Information);

        // from config
        Manifest.SqlInfo.SqlMachineName = Environment.MachineName;
        // Stores the host from the installer configuration, which may differ from the local
        // machine name set above.
        Manifest.SqlInfo.SqlHost = Context.InstallerConfigs.SQLServerHost;

        // Any failure is only logged as a warning, so cloning goes on with the SQL fields that
        // were filled before the failure.
        try
        {
            // from DB directly
            var verionAndEdition = await Retry.DoAsync(() => SQLHelper.QuerySqlServerInfoAsync(Context.MasterConnStr), Context.RetryInterval);
            // A query that returns no row leaves the version and edition unset.
            if (verionAndEdition.HasValue)
            {
                (Manifest.SqlInfo.SqlVersion, Manifest.SqlInfo.SqlEdition) = verionAndEdition.Value;
            }

            Manifest.SqlInfo.Properties = await Retry.DoAsync(() => SQLHelper.QuerySqlServerGlobalPropertiesAsync(Context.MasterConnStr), Context.RetryInterval);
            Manifest.SqlInfo.SqlUserToRoles = await Retry.DoAsync(() => SQLHelper.QuerySqlLoginsRolesAsync(Context.MasterConnStr), Context.RetryInterval);
        }
        catch (Exception ex)
        {
            // Logs the inner exception's message when there is one, which can carry the underlying
            // cause after retries.
            Log.Warning("Failed to collect SQL Server information from 'master' db: {InnerExceptionMessage}", ex.InnerException?.Message ?? ex.Message);
        }
    }
}
