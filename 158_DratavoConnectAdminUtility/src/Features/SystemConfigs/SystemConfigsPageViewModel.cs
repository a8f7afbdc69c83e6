/*
 * Coordinates the system configs page. On activation it asks the watchdog which connect services
 * exist, and uses that to enable the two config sections. If the installer configs were loaded
 * from the database, it also enables the page, reads the logging service's log level from SQL and
 * prefills both sections. Changing LogLevel afterwards writes the new level back through the same
 * logging-service connection string.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services;

namespace Dratavo.Connect.AdminUtility.Features.SystemConfigs;

public partial class SystemConfigsPageViewModel : PageViewModelBase
{
    private static readonly Serilog.ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);
    private DialogService DialogService { get; }

    private IWatchdogService WatchdogService { get; }

    private IConnectionStringService ConnectionStringService { get; }
    private InstallerConfigsProvider InstallerConfigsProvider { get; }
    /// <summary>
    /// Page-level switch that OnActivateAsync sets to false whenever the installer configs were not
    /// loaded from the database.
    /// </summary>
    [ObservableProperty] private bool _isEnabled;
    [ObservableProperty] private MsConfigSectionViewModel _msConfigSectionViewModel = null!;
    [ObservableProperty] private FsConfigSectionViewModel _fsConfigSectionViewModel = null!;
    [ObservableProperty] private InjectAdminUserInputViewModel _injectAdminUserInputViewModel;
    [ObservableProperty] private InjectApiClientInputViewModel _injectApiClientInputViewModel;
    [ObservableProperty] private string _logLevel = null!;
    public string[] AllLogLevels { get; } = LogLevelString.AllLevels;
    public SystemConfigsPageViewModel(
        DialogService dialogService,
        IWatchdogService watchdogService,
        MsConfigSectionViewModel msConfigSectionViewModel,
        IConnectionStringService connectionStringService,
        InstallerConfigsProvider installerConfigsProvider,
        InjectAdminUserInputViewModel injectAdminUserInputViewModel,
        InjectApiClientInputViewModel injectApiClientInputViewModel,
        FsConfigSectionViewModel fsConfigSectionViewModel)
    {
        DialogService = dialogService;
        WatchdogService = watchdogService;
        ConnectionStringService = connectionStringService;
        InstallerConfigsProvider = installerConfigsProvider;
        _injectAdminUserInputViewModel = injectAdminUserInputViewModel;
        _injectApiClientInputViewModel = injectApiClientInputViewModel;
        FsConfigSectionViewModel = fsConfigSectionViewModel;
        MsConfigSectionViewModel = msConfigSectionViewModel;
    }

    public override async Task OnActivateAsync(CancellationToken ct = default)
    {
        await base.OnActivateAsync(ct);

        var services = await WatchdogService.GetConnectServicesAsync();
        // Each section is enabled only if its service key appears in the watchdog's map, whatever
        // the page-level IsEnabled below turns out to be.
        MsConfigSectionViewModel.IsEnabled = services.ContainsKey("SOTICONNECTMS");
        FsConfigSectionViewModel.IsEnabled = services.ContainsKey("SOTICONNECTFSS");

        // Without database-loaded configs, the page is disabled and both the log level read and
        // the section prefills are skipped. The section flags set above are left as they are.
        if (!InstallerConfigsProvider.IsLoadedFromDb)
        {
            IsEnabled = false;
            return;
        }

        IsEnabled = true;

        // This assigns LogLevel through the generated setter, so a value that differs from the
        // current one also fires OnLogLevelChanged and is written back to the database.
        await RefreshLogLevelAsync();


        MsConfigSectionViewModel.Prefill();
        FsConfigSectionViewModel.Prefill();
    }

    public async Task RefreshLogLevelAsync()
    {
        // Item1 of the tuple is the connection string. A null result leaves the current LogLevel
        // unchanged.
        var logLevel = await SQLHelper.GetLoggingServiceLogLevelAsync(InstallerExtras.GetConnectionStringFromConfig(InstallerConfigsProvider.Configs, "DratavoConnectLoggingService").Item1);
        if (logLevel is not null)
        {
            LogLevel = logLevel;
        }
    }

    partial void OnLogLevelChanged(string oldValue, string newValue)
    {
        if (oldValue != newValue)
        {
            // Both read and write use the connection string of the "DratavoConnectLoggingService"
            // config entry.
            var (loggingConnStr, _) = InstallerExtras.GetConnectionStringFromConfig(InstallerConfigsProvider.Configs, "DratavoConnectLoggingService");
            // The write starts on the thread pool and is not awaited, so the property setter
            // returns without waiting for the database.
            _ = Task.Run(() => SQLHelper.SetLoggingServiceLogLevelAsync(loggingConnStr, newValue));
        }
    }
}
