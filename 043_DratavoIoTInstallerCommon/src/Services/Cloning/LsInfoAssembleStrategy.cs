using System.ServiceProcess;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Cloning;
using Dratavo.IoT.Common.Logging;
namespace Dratavo.IoT.Installer.Common.Services.Cloning;

/// <summary>
/// Collects the Logging Service address and port, preferring the logging database and falling back
/// to the installed service's JSON app settings.
/// </summary>
internal class LsInfoAssembleStrategy : BaseInfoAssemblyStrategy
{
    public override string Name => "Logging Service";

    public override async Task ExecuteAsync()
    {
        if (Context.LsDbAvailable)
        {
            // Best to use whatever is in the db
            // Try to parse
            if (int.TryParse(await Retry.DoAsync(() => SQLHelper.GetLoggingServiceSettingAsync(Context.LsConnStr, "ls_listen_port"), Context.RetryInterval), out var lsListenTo))
            {
                // Set only when the stored value parses as an integer, so a missing or malformed
                // port leaves the common port null and lets the app settings fill it later.
                Context.CommonLsHttpsPort = lsListenTo;
            }

            Context.CommonLsAddress = await Retry.DoAsync(() => SQLHelper.GetLoggingServiceSettingAsync(Context.LsConnStr, "hostaddress"), Context.RetryInterval);
        }

        //LS is not part of db, have to check just in case it is installed
        var lsWindowsService = Context.InstalledServices.FirstOrDefault(x => x.ServiceName == ServiceNamesEnum.Dratavo_IoT_Logging_Services.ToString());
        // The database values above are kept even when the service is not installed locally; only
        // the local component entry is skipped.
        if (lsWindowsService == null)
        {
            return;
        }
        var appSettingsPath = Context.InstallerConfigs.ServiceConfigs[ServiceNamesEnum.Dratavo_IoT_Logging_Services].AppSettingsDestinationPath;
        if (!InstallerExtras.TryGetComponentId(appSettingsPath, out var componentId))
        {
            // Only a warning: the component is still added to the manifest, with whatever value
            // TryGetComponentId left in componentId.
            Log.Warning($"LS is installed but component missing component id");
        }

        var lsComponent = PopulateComponentAsWindowsService<LsComponentInfo>(componentId, lsWindowsService);

        lsComponent.ProductVersion = Context.CommonProductVersion;

        //This is the only source of this info
        ApplyInfo(appSettingsPath, lsComponent);
    }

    /// <summary>
    /// The database is preferred for both values; the app settings are read only to fill what the
    /// database did not give.
    /// </summary>
    private void ApplyInfo(string appSettingsPath, LsComponentInfo lsComponent)
    {
        //override the db value only if not present
        if (Context.CommonLsHttpsPort == null)
        {
            // Try to parse
            if (int.TryParse(GetLsSettingFromAppSettings(appSettingsPath, "ls_listen_port"), out var lsListenTo))
            {
                // This goes on the component, not on the common port, so the common value stays
                // null when the database had none.
                lsComponent.HttpsPort = lsListenTo;
            }
        }

        //override db value only if not present 
        lsComponent.Fqdn = string.IsNullOrEmpty(Context.CommonLsAddress) ? GetLsSettingFromAppSettings(appSettingsPath, "hostaddress") : Context.CommonLsAddress;
    }

    private string GetLsSettingFromAppSettings(string appSettingsPath, string settingKey)
    {
        var configPath = Dratavo.IoT.Common.LocalSettings.Paths.GetPathForAppConfigJson(appSettingsPath);
        var jsonCfg = new Dratavo.IoT.Common.Json.JsonConfig(Log.Wrap());
        return jsonCfg.ExtractSettingFromJsonFile(configPath, settingKey, "AppSettings");
    }
}
