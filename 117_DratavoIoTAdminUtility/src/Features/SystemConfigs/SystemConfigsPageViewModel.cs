/*
 * Backs the system configuration page. On activation it asks the watchdog service which connect
 * services exist and enables the MS and FS config sections from that answer. It then unlocks the
 * page only if the installer configs came from the database. Once unlocked, it reads the logging
 * service's log level from SQL and prefills both sections. Later changes to LogLevel are written
 * back to that database in the background, using the same connection string lookup.
 */
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using Dratavo.IoT.AdminUtility.Dialog;
using Dratavo.IoT.AdminUtility.ViewModels;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.Services;
using Dratavo.IoT.LoggingService.Models;

namespace Dratavo.IoT.AdminUtility.Features.SystemConfigs;

public partial class SystemConfigsPageViewModel : PageViewModelBase
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);
    private DialogService DialogService { get; }
    private IWatchdogService WatchdogService { get; }
    private IConnectionStringService ConnectionStringService { get; }
    private InstallerConfigsProvider InstallerConfigsProvider { get; }


    /// <summary>
    /// Page-wide switch that stays false unless the installer configs were loaded from the
    /// database.
    /// </summary>
    [ObservableProperty] private bool _isEnabled = false;
    [ObservableProperty] private MsConfigSectionViewModel _msConfigSectionViewModel;
    [ObservableProperty] private FsConfigSectionViewModel _fsConfigSectionViewModel;
    [ObservableProperty] private InjectAdminUserInputViewModel _injectAdminUserInputViewModel;
    [ObservableProperty] private InjectApiClientInputViewModel _injectApiClientInputViewModel;

    // Log Service section
    public string[] AllLogLevels { get; } = LogLevelString.AllLevels;
    /// <summary>
    /// Stays null until RefreshLogLevelAsync finds a stored level.
    /// </summary>
    [ObservableProperty] private string _logLevel = null!;

    public SystemConfigsPageViewModel(DialogService dialogService, IWatchdogService watchdogService, MsConfigSectionViewModel msConfigSectionViewModel,
        IConnectionStringService connectionStringService, InstallerConfigsProvider installerConfigsProvider, InjectAdminUserInputViewModel injectAdminUserInputViewModel,
        InjectApiClientInputViewModel injectApiClientInputViewModel, FsConfigSectionViewModel fsConfigSectionViewModel)
    {
        DialogService = dialogService;
        WatchdogService = watchdogService;
        ConnectionStringService = connectionStringService;
        InstallerConfigsProvider = installerConfigsProvider;
        // These two are assigned straight to their backing fields, so no change notification is
        // raised for them, unlike the two sections below.
        _injectAdminUserInputViewModel = injectAdminUserInputViewModel;
        _injectApiClientInputViewModel = injectApiClientInputViewModel;
        FsConfigSectionViewModel = fsConfigSectionViewModel;
        MsConfigSectionViewModel = msConfigSectionViewModel;
    }

    public override async Task OnActivateAsync(CancellationToken ct = default)
    {
        await base.OnActivateAsync(ct);

        var serviceDescriptions = await WatchdogService.GetConnectServicesAsync();
        // The sections are enabled or disabled before the database check, so this runs even when
        // the page itself stays disabled.
        MsConfigSectionViewModel.IsEnabled = serviceDescriptions.ContainsKey("SOTICONNECTMS");
        FsConfigSectionViewModel.IsEnabled = serviceDescriptions.ContainsKey("SOTICONNECTFSS");

        if (!InstallerConfigsProvider.IsLoadedFromDb)
        {
            IsEnabled = false;
            return;
        }

        IsEnabled = true;

        // Setting LogLevel here also triggers OnLogLevelChanged, so the value just read is written
        // back once (for example, null to "Info").
        await RefreshLogLevelAsync();
        MsConfigSectionViewModel.Prefill();
        FsConfigSectionViewModel.Prefill();
    }

    public async Task RefreshLogLevelAsync()
    {
        var (loggingServiceConnStr, _) = InstallerExtras.GetConnectionStringFromConfig(InstallerConfigsProvider.Configs, "DratavoConnectLoggingService");
        var logLevel = await SQLHelper.GetLoggingServiceLogLevelAsync(loggingServiceConnStr);
        // A null result leaves the current level unchanged.
        if (logLevel is not null)
        {
            LogLevel = logLevel;
        }
    }

    partial void OnLogLevelChanged(string? oldValue, string newValue)
    {
        if (oldValue == newValue) return;

        var (loggingServiceConnStr, _) = InstallerExtras.GetConnectionStringFromConfig(InstallerConfigsProvider.Configs, "DratavoConnectLoggingService");

        // Fire-and-forget: the setter returns at once and the task is discarded, so a failed write
        // is not observed here.
        _ = Task.Run(() => SQLHelper.SetLoggingServiceLogLevelAsync(loggingServiceConnStr, newValue));
    }
}
