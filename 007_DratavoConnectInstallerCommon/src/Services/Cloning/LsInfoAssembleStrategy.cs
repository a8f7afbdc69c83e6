/*
 * Collects Logging Service details for the clone manifest. When the LS database is reachable it
 * first stores the listen port and host address in the shared context. If the LS Windows service
 * is installed, it builds an LsComponentInfo from that service and its component id, then fills in
 * the port and FQDN. Values from the database take priority, and the LS app-config JSON is the
 * fallback.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Cloning;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using LocalSettings = Dratavo.Connect.Common.LocalSettings;

namespace Dratavo.Connect.Installer.Common.Services.Cloning;

/// <inheritdoc />
internal class LsInfoAssembleStrategy : BaseInfoAssemblyStrategy
{
    /// <inheritdoc />
    public override string Name => "Logging Service";

    /// <inheritdoc />
    public override async Task ExecuteAsync()
    {
        // LS may be installed with MS DB access
        if (Context.LsDbAvailable)
        {
            // configured common LS port and host name from DB
            if (int.TryParse(await Retry.DoAsync(() => SQLHelper.GetLoggingServiceSettingAsync(Context.LsConnStr, "ls_listen_port"), Context.RetryInterval, 3), out var lsPort))
            {
                // Keeping the port on the context makes ApplyInfo skip the app-settings lookup
                // later; a value that is not an integer leaves it null.
                Context.CommonLsHttpsPort = lsPort;
            }

            // This may come back null or empty, and ApplyInfo then falls back to the app-settings
            // host address.
            Context.CommonLsAddress = await Retry.DoAsync(() => SQLHelper.GetLoggingServiceSettingAsync(Context.LsConnStr, "hostaddress"), Context.RetryInterval, 3);
        }

        var lsWindowsService = Context.InstalledServices.FirstOrDefault(x => x.ServiceName == ServiceNamesEnum.SOTICONNECTLS.ToString());
        if (lsWindowsService == null)
        {
            // LS not installed
            return;
        }

        var lsAppSettingsPath = Context.InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTLS].AppSettingsDestinationPath;
        // A missing id only logs a warning; execution continues and passes the out value on as the
        // component id.
        if (!InstallerExtras.TryGetComponentId(lsAppSettingsPath, out var lsComponentId))
        {
            Log.Warning("LS is installed but component missing component id");
        }

        var lsComponent = PopulateComponentAsWindowsService<LsComponentInfo>(lsComponentId, lsWindowsService);
        lsComponent.ProductVersion = Context.CommonProductVersion;
        ApplyInfo(lsAppSettingsPath, lsComponent);
    }

    private void ApplyInfo(string appSettingsPath, LsComponentInfo lsComponent)
    {
        // The port is read from app settings only when the database gave none; for example "8443"
        // becomes HttpsPort 8443, while unparsable text leaves HttpsPort unchanged.
        if (Context.CommonLsHttpsPort == null && int.TryParse(GetLsSettingFromAppSettings(appSettingsPath, "ls_listen_port"), out var lsPort))
        {
            lsComponent.HttpsPort = lsPort;
        }

        lsComponent.Fqdn = string.IsNullOrEmpty(Context.CommonLsAddress) ? GetLsSettingFromAppSettings(appSettingsPath, "hostaddress") : Context.CommonLsAddress;
    }

    private string GetLsSettingFromAppSettings(string appSettingsPath, string settingKey)
    {
        // Each call builds a new JsonConfig and reads the file again, so ApplyInfo can read it
        // twice, each time looking the key up under the "AppSettings" section.
        var lsAppSettingsAppSettingsPath = LocalSettings.Paths.GetPathForAppConfigJson(appSettingsPath);
        var jsonConfig = new JsonConfig(Log.Wrap());
        return jsonConfig.ExtractSettingFromJsonFile(lsAppSettingsAppSettingsPath, settingKey, "AppSettings");
    }
}
