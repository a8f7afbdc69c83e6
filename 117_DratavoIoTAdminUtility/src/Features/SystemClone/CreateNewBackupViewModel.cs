/*
 * Backs the "Create new" backup tab: it holds the backup folder, description, log-skipping flag
 * and a shared database connection view model. Each activation resets the folder to the default
 * clone path and then tries to prefill the server, SQL username and authentication mode from a
 * watchdog-reported service's path. The browse command replaces the folder only when the picker
 * returns one.
 */
using System.Reflection;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using Dratavo.IoT.AdminUtility.Dialog;
using Dratavo.IoT.AdminUtility.Validators;
using Dratavo.IoT.AdminUtility.Extensions;
using Dratavo.IoT.AdminUtility.Features.DatabaseConfigs;
using Dratavo.IoT.AdminUtility.ViewModels;
using Dratavo.IoT.Common.Extensions;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.Services;
using Dratavo.IoT.Installer.Common.Services.Cloning;

namespace Dratavo.IoT.AdminUtility.Features.SystemClone;

public partial class CreateNewBackupViewModel : PageViewModelBase, ITabViewModel
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

    [ObservableProperty] private bool _isEnabled;

    [ObservableProperty] private DatabaseConnectionViewModel _databaseConnectionViewModel;

    /// <summary>
    /// Required field; the generated setter re-validates on every assignment, so errors appear as
    /// soon as the value changes.
    /// </summary>
    [CustomRequired]
    [NotifyDataErrorInfo]
    [ObservableProperty]
    private string _backupLocation;

    [ObservableProperty] private string _description;

    [ObservableProperty] private bool _skipLogs;

    public string TabName => "Create new";

    private IWatchdogService WatchdogService { get; }
    private InstallerConfigsProvider InstallerConfigsProvider { get; }
    private IConnectionStringService ConnectionStringService { get; }
    private DialogService DialogService { get; }
    private CloneService CloneService { get; }

    public CreateNewBackupViewModel(
        DatabaseConnectionViewModel databaseConnectionViewModel,
        IWatchdogService watchdogService,
        IConnectionStringService connectionStringService,
        DialogService dialogService,
        InstallerConfigsProvider installerConfigsProvider,
        CloneService cloneService)
    {
        WatchdogService = watchdogService;
        ConnectionStringService = connectionStringService;
        DialogService = dialogService;
        InstallerConfigsProvider = installerConfigsProvider;
        CloneService = cloneService;
        DatabaseConnectionViewModel = databaseConnectionViewModel;
    }

    /// <summary>
    /// Base activation runs before the prefill, and each activation overwrites any folder the user
    /// entered earlier.
    /// </summary>
    public override async Task OnActivateAsync(CancellationToken ct = default)
    {
        await base.OnActivateAsync(ct);
        await PrefillAsync();
    }

    private async Task PrefillAsync()
    {
        BackupLocation = InstallerUiConstants.DefaultCloneFolderPath;

        Dictionary<string, ServiceDescription> serviceDescriptions =
            await WatchdogService.GetServiceDescriptionsAsync(new List<string>
                {"SOTICONNECTMS", "SOTICONNECTFSS"});

        // The first service name is preferred and the second is the fallback; if neither is
        // reported, the method returns with the connection fields unchanged.
        if (!serviceDescriptions.TryGetValue("SOTICONNECTMS", out ServiceDescription backend) &&
            !serviceDescriptions.TryGetValue("SOTICONNECTFSS", out backend)) return;

        // The service's PathName is parsed for connection details; the fields are set only when
        // the parse succeeds, otherwise they keep their earlier values.
        if (ConnectionStringService.TryExtractConnectionStringNoPassword(
                backend.PathName,
                out string server,
                out string sqlUsername,
                out bool isIntegratedSecurity))
        {
            DatabaseConnectionViewModel.Server = server;
            DatabaseConnectionViewModel.SqlUsername = sqlUsername;
            DatabaseConnectionViewModel.IsIntegratedSecurity = isIntegratedSecurity;
        }
    }

    [RelayCommand]
    public async Task BrowseBackupLocationAsync()
    {
        // The picker opens at the current location; a null or empty result, as on cancel, leaves
        // BackupLocation unchanged.
        var dir = await ((TopLevel) App.MainWindow).StorageProvider.OpenFolderPickerAsync(
            App.Translation("Backup_ChooseFolder_Title"), BackupLocation);
        if (!string.IsNullOrEmpty(dir)) BackupLocation = dir;
    }
}
