/*
 * Page view model for the "Create new" tab. It collects a backup folder, a description, a
 * skip-logs option and a database login, then runs the backup steps in a dialog. On activation it
 * resets the folder to a default and tries to prefill the server, user and integrated-security
 * setting from one of two watched services. Creating a backup first validates this model and the
 * connection model. It then writes every input into the shared installer configs and validates
 * them there. Only after that does it open a CloneStepsViewModel that reads those same configs.
 */
using System;
using Avalonia.Controls;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.AdminUtility.Extensions;
using Dratavo.Connect.AdminUtility.Features.DatabaseConfigs;
using Dratavo.Connect.AdminUtility.Navigation;
using Dratavo.Connect.AdminUtility.Validators;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Cloning;
using Dratavo.Connect.Common.Logging;
using Serilog;

namespace Dratavo.Connect.AdminUtility.Features.SystemClone;

public partial class CreateNewBackupViewModel : PageViewModelBase, ITabViewModel
{
    private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    [ObservableProperty]
    private bool _isEnabled;

    [ObservableProperty]
    private DatabaseConnectionViewModel _databaseConnectionViewModel;

    /// <summary>
    /// Required field: ValidateAllProperties in CreateBackupAsync flags an empty path, and
    /// NotifyDataErrorInfo reports errors as the value changes.
    /// </summary>
    [ObservableProperty, CustomRequired]
    [NotifyDataErrorInfo]
    private string _backupLocation;

    [ObservableProperty]
    private string _description;

    [ObservableProperty]
    private bool _skipLogs;


    public string TabName => "Create new";

    private IWatchdogService WatchdogService { get; }
    private InstallerConfigsProvider InstallerConfigsProvider { get; }
    private IConnectionStringService ConnectionStringService { get; }
    private DialogService DialogService { get; }
    private CloneService CloneService { get; }
    private CloneConfigurationValidation CloneConfigurationValidation { get; }

    public CreateNewBackupViewModel(
        DatabaseConnectionViewModel databaseConnectionViewModel,
        IWatchdogService watchdogService,
        IConnectionStringService connectionStringService,
        DialogService dialogService,
        InstallerConfigsProvider installerConfigsProvider,
        CloneService cloneService,
        CloneConfigurationValidation cloneConfigurationValidation)
    {
        WatchdogService = watchdogService;
        ConnectionStringService = connectionStringService;
        DialogService = dialogService;
        InstallerConfigsProvider = installerConfigsProvider;
        CloneService = cloneService;
        CloneConfigurationValidation = cloneConfigurationValidation;
        DatabaseConnectionViewModel = databaseConnectionViewModel;
    }

    public override async Task OnActivateAsync(CancellationToken ct = default)
    {
        await base.OnActivateAsync(ct);
        await PrefillAsync();
    }

    private async Task PrefillAsync()
    {
        // Runs on every activation, so a folder picked on an earlier visit is replaced by the
        // default before the services are queried.
        BackupLocation = InstallerUiConstants.DefaultCloneFolderPath;

        var services = await WatchdogService.GetServiceDescriptionsAsync(["SOTICONNECTMS", "SOTICONNECTFSS"]);
        // The SOTICONNECTMS entry wins and SOTICONNECTFSS is only tried when it is absent. If
        // neither is found, the connection fields keep their current values.
        if (!services.TryGetValue("SOTICONNECTMS", out var connectService) &&
            !services.TryGetValue("SOTICONNECTFSS", out connectService))
        {
            return;
        }

        // Only the server, the user and the integrated-security flag come from the service's
        // PathName; the password is never prefilled. When extraction fails, nothing is changed.
        if (ConnectionStringService.TryExtractConnectionStringNoPassword(connectService.PathName,
                out var dataSource,
                out var dbUserId,
                out var integratedSecurity))
        {
            DatabaseConnectionViewModel.Server = dataSource;
            DatabaseConnectionViewModel.SqlUsername = dbUserId;
            DatabaseConnectionViewModel.IsIntegratedSecurity = integratedSecurity;
        }
    }

    [RelayCommand]
    public async Task BrowseBackupLocationAsync()
    {
        var selectedPath = await App.MainWindow!.StorageProvider.OpenFolderPickerAsync(
            App.Translation("Backup_ChooseFolder_Title"),
            BackupLocation);

        // A null or empty result means no folder was chosen, so the current location stays.
        if (!string.IsNullOrEmpty(selectedPath))
            BackupLocation = selectedPath;
    }

    /// <summary>
    /// Blocks a second backup from starting while one is still running.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    public async Task CreateBackupAsync()
    {
        // Both models are validated before the check, so the errors of each show at once rather
        // than only those of the first.
        DatabaseConnectionViewModel.ValidateAllProperties();
        ValidateAllProperties();
        if (HasErrors || DatabaseConnectionViewModel.HasErrors)
        {
            return;
        }

        // Any exception from writing or validating the configs ends up in the catch, and the steps
        // dialog does not open.
        try
        {
            // The target folder, the options and the database login go into the shared configs,
            // which the validation and the clone steps read again.
            var configs = InstallerConfigsProvider.Configs;
            configs.ConfigureForCreateBackup(BackupLocation, Description, SkipLogs,
                DatabaseConnectionViewModel.Server, DatabaseConnectionViewModel.SqlUsername,
                DatabaseConnectionViewModel.SqlPassword, DatabaseConnectionViewModel.IsIntegratedSecurity);
            await CloneConfigurationValidation.ValidateForBackupAsync(configs);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to create backup");
            await DialogService.ShowErrorMessageBoxAsync(App.Translation("Backup_FailedToProceed"), ex);
            return;
        }

        // A fresh steps model is built on each run and picks up the configs written above.
        // InitAsync must finish before the dialog is shown.
        var dialogContent = new CloneStepsViewModel(WatchdogService, InstallerConfigsProvider, CloneService);
        dialogContent.Title = App.Translation("Clone_CreateBackupTitle");
        await dialogContent.InitAsync();
        await DialogService.ShowContentDialogAsync(dialogContent.Title, dialogContent);
    }
}
