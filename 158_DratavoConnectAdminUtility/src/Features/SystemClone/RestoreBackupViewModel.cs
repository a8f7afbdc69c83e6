/*
 * Drives the restore tab: the user picks a backup archive and password, and the view model loads
 * it into a ClonePackage, lists its hosts, and pre-fills the restore option inputs from the
 * selected instance. The tab is enabled only while the watchdog reports no Connect services.
 * Loading a backup first unloads any earlier one. Restoring validates this model and the option
 * inputs, tests the SQL connection when needed, and writes the options into the shared
 * InstallerConfigs. It then validates them against the package and runs the clone steps dialog; on
 * success the package is released and the installed-service check runs again.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Security.Cryptography;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.AdminUtility.Extensions;
using Dratavo.Connect.AdminUtility.Features.DatabaseConfigs;
using Dratavo.Connect.AdminUtility.Validators;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Cloning;
using ILogger = Serilog.ILogger;

namespace Dratavo.Connect.AdminUtility.Features.SystemClone;

public partial class RestoreBackupViewModel : PageViewModelBase, ITabViewModel
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType);

    public string TabName => "Restore";

    /// <summary>
    /// True only when the watchdog returns no Connect services; set by
    /// CheckAnyServiceInstalledAsync.
    /// </summary>
    [ObservableProperty] private bool _isEnabled;

    [ObservableProperty, CustomRequired, NotifyDataErrorInfo] private string _backupLocation = null!;
    [ObservableProperty, CustomRequired, NotifyDataErrorInfo] private string _backupPassword = null!;

    [ObservableProperty] private string _description = null!;
    [ObservableProperty] private string _selectedInstance = null!;

    /// <summary>
    /// The loaded backup, owned by this view model and null until a load succeeds; UnloadBackup
    /// disposes it and clears it.
    /// </summary>
    [ObservableProperty] private ClonePackage? _clonePackage;

    [ObservableProperty]
    private ObservableCollection<BackupHostViewModel> _backupContentItems = null!;

    [ObservableProperty, CustomRequired, NotifyDataErrorInfo]
    private RestoreOptionInputViewModel _restoreOptionInputViewModel;

    // Services ----------------------------------------------------------------------------------------------
    private DialogService DialogService { get; }
    /// <summary>
    /// Its Configs object is shared: loading, prefilling and restoring all change the same
    /// instance.
    /// </summary>
    private InstallerConfigsProvider InstallerConfigsProvider { get; }
    private IWatchdogService WatchdogService { get; }
    private CloneService CloneService { get; }
    private CloneConfigurationValidation CloneConfigurationValidation { get; }

    public RestoreBackupViewModel(
        DialogService dialogService,
        InstallerConfigsProvider installerConfigsProvider,
        IWatchdogService watchdogService,
        RestoreOptionInputViewModel restoreOptionInputViewModel,
        CloneService cloneService,
        CloneConfigurationValidation cloneConfigurationValidation)
    {
        DialogService = dialogService;
        InstallerConfigsProvider = installerConfigsProvider;
        WatchdogService = watchdogService;
        CloneService = cloneService;
        CloneConfigurationValidation = cloneConfigurationValidation;
        RestoreOptionInputViewModel = restoreOptionInputViewModel;
    }

    public override async Task OnActivateAsync(CancellationToken ct = default)
    {
        await base.OnActivateAsync(ct);
        // The check runs on every activation, so the tab turns off once a service has been
        // installed.
        await CheckAnyServiceInstalledAsync();
    }

    private async Task CheckAnyServiceInstalledAsync()
    {
        var connectServices = await WatchdogService.GetConnectServicesAsync();
        // For example, one returned service gives Count 1, so IsEnabled becomes false.
        IsEnabled = connectServices.Count == 0;
    }

    [RelayCommand]
    public async Task BrowseBackupLocationAsync()
    {
        // The picker starts at the last chosen file, or at the default clone folder when none is
        // set.
        var selectedFile = string.IsNullOrEmpty(BackupLocation)
                               ? InstallerUiConstants.DefaultCloneFolderPath
                               : BackupLocation;

        var path = await App.MainWindow.StorageProvider.OpenFilePickerAsync(
            App.Translation("Backup_ChooseFolder_Title"),
            [AdminUtilityConstants.BackupExtensionFilter, FilePickerFileTypes.All],
            selectedFile);

        // An empty result means the picker was cancelled, so the earlier location is kept.
        if (!string.IsNullOrEmpty(path))
        {
            BackupLocation = path;
        }
    }

    [RelayCommand]
    public async Task LoadBackupAsync()
    {
        // Required-field validation runs first; if any field fails, nothing is unloaded or loaded.
        ValidateAllProperties();

        if (HasErrors)
        {
            return;
        }

        SetBusy(true);
        // The previous package is released before loading, so a failed load leaves no backup
        // loaded.
        UnloadBackup();

        try
        {
            InstallerConfigs configs = InstallerConfigsProvider.Configs;
            configs.ConfigureForRestoreBackup(BackupLocation, BackupPassword, Description);

            // Throws when the archive can't be read, for example with a wrong password; the catch
            // then shows the invalid-archive message.
            ClonePackage = await CloneConfigurationValidation.ValidateExistingBackupReadableAsync(configs);
            CloneContext context = ClonePackage.Context;

            Log.Information("Loaded backup version {ContextCommonProductVersion}", context.CommonProductVersion);

            Description = context.Manifest.Description;
            BackupContentItems = new ObservableCollection<BackupHostViewModel>(BackupHostViewModel.Create(context));
            // With no hosts in the manifest, the default entry's Key is null, so SelectedInstance
            // becomes empty and the prefill below returns at once.
            SelectedInstance = context.Manifest.Hosts.FirstOrDefault().Key ?? string.Empty;

            await PrefillRestoreInputModelAsync(InstallerConfigsProvider.Configs, ClonePackage.Context, SelectedInstance);

            SetBusy(false);
        }
        catch (Exception e)
        {
            // Busy is cleared in each branch instead of in a finally block, so the flag is reset
            // before the error dialog opens.
            SetBusy(false);
            var errorMessage = App.Translation("Backup_InvalidArchive");
            Log.Error(e, "{ErrorMessage}", errorMessage);
            await DialogService.ShowErrorMessageBoxAsync(errorMessage, e);
        }
    }

    private void UnloadBackup()
    {
        try
        {
            // The displayed fields are cleared only when a package was loaded; the finally block
            // nulls the package even if Dispose throws.
            if (ClonePackage is not null)
            {
                SelectedInstance = string.Empty;
                Description = string.Empty;
                BackupContentItems = [];
                ClonePackage.Dispose();
            }
        }
        catch (Exception e)
        {
            Log.Warning(e, "Failed to dispose clone package");
        }
        finally
        {
            ClonePackage = null;
        }
    }

    [RelayCommand]
    public async Task SelectInstanceToRestoreAsync(string instance)
    {
        SelectedInstance = instance;

        // Without a loaded package, the selection is only recorded.
        if (ClonePackage is not null)
        {
            Log.Information("Populating InstallerConfigs from clone");
            SetBusy(true);
            await PrefillRestoreInputModelAsync(InstallerConfigsProvider.Configs, ClonePackage.Context,
                                                instance);

            SetBusy(false);
        }
    }

    private async Task PrefillRestoreInputModelAsync(
        InstallerConfigs configs,
        CloneContext context,
        string selectedInstance)
    {
        // An empty instance name means nothing to prefill from.
        if (string.IsNullOrEmpty(selectedInstance))
        {
            return;
        }

        try
        {
            // Loading the configs from the clone runs on the thread pool; Prefill then runs after
            // the await, back on the caller's context.
            await Task.Run(() => configs.LoadConfigsFromClone(selectedInstance, context));
            RestoreOptionInputViewModel.Prefill(configs, context);
        }
        catch (Exception e)
        {
            // Prefill failures are only logged, so loading and selecting still finish without an
            // error dialog.
            Log.Error(e, "Failed to prefill with information from the backup");
        }
    }

    /// <summary>
    /// Concurrent runs are blocked, so a second click can't start another restore while one is in
    /// progress.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    public async Task RestoreBackupAsync()
    {
        RestoreOptionInputViewModel.ValidateAllProperties();
        ValidateAllProperties();

        if (HasErrors || RestoreOptionInputViewModel.HasErrors)
        {
            return;
        }

        try
        {
            // A failed connection test becomes an exception carrying its message, so the shared
            // catch reports it in the same way as a validation error.
            if (RestoreOptionInputViewModel.NeedsSqlInput)
            {
                DatabaseConnectionViewModel connectionVm = RestoreOptionInputViewModel.DatabaseConnectionViewModel;
                await connectionVm.TestConnectionCommand.ExecuteAsync(null);
                if (!connectionVm.TestSuccess)
                {
                    throw new Exception(connectionVm.TestMessage);
                }
            }

            InstallerConfigs installerConfigs = InstallerConfigsProvider.Configs;
            RestoreOptionInputViewModel.SaveToInstallerConfigs(installerConfigs);
            // The mode is set after the options are saved, so the validation below sees a complete
            // restore configuration.
            installerConfigs.SetupMethod = InstallMode.RestoreBackup;

            // Any exception thrown here stops the restore before the steps dialog opens.
            await CloneConfigurationValidation.ValidateForRestoreAsync(installerConfigs, ClonePackage!);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to restore backup");
            await DialogService.ShowErrorMessageBoxAsync(App.Translation("Backup_FailedToProceed"), ex);

            return;
        }

        // The dialog reads the same InstallerConfigsProvider, so it uses the options saved above.
        var dialogContent = new CloneStepsViewModel(WatchdogService, InstallerConfigsProvider, CloneService);
        dialogContent.Title = App.Translation("Clone_RestoreBackupTitle");
        await dialogContent.InitAsync(ClonePackage!);
        await DialogService.ShowContentDialogAsync(dialogContent.Title, dialogContent);
        // A missing or failed result keeps the backup loaded, so the user can try again.
        if (dialogContent.ResultViewModel?.Success ?? false)
        {
            UnloadBackup();
            await CheckAnyServiceInstalledAsync();
        }
    }

    public override void Dispose()
    {
        // The package is released before the base class disposes.
        UnloadBackup();

        base.Dispose();
    }
}
