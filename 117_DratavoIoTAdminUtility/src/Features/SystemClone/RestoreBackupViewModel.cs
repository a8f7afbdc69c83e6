/*
 * Drives the restore tab, where the user picks a backup archive and password, loads it, chooses a
 * host instance from its manifest, reviews the prefilled restore options and then runs the restore
 * in a step dialog. Loading validates the fields, unloads any earlier package, configures the
 * shared installer configs and reads the archive into a ClonePackage. That package's context then
 * fills the description, the host list and the option input. Choosing another instance prefills
 * again from the same package. The tab is enabled only while the watchdog reports no installed
 * services, which is checked on activation and after a successful restore.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dratavo.IoT.AdminUtility.Dialog;
using Dratavo.IoT.AdminUtility.Extensions;
using Dratavo.IoT.AdminUtility.Validators;
using Dratavo.IoT.AdminUtility.ViewModels;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.Services;
using Dratavo.IoT.Installer.Common.Services.Cloning;
using static Dratavo.IoT.AdminUtility.App;

namespace Dratavo.IoT.AdminUtility.Features.SystemClone;

public partial class RestoreBackupViewModel : PageViewModelBase, ITabViewModel
{
    public string TabName => "Restore";

    /// <summary>
    /// Set only by CheckAnyServiceInstalledAsync: true when the watchdog lists zero services.
    /// </summary>
    [ObservableProperty]
    private bool _isEnabled;

    [ObservableProperty]
    [CustomRequired]
    [NotifyDataErrorInfo]
    private string _backupLocation;

    [ObservableProperty]
    [CustomRequired]
    [NotifyDataErrorInfo]
    private string _backupPassword;

    [ObservableProperty]
    private string _description;

    [ObservableProperty]
    private string _selectedInstance;

    /// <summary>
    /// Owned by this view model and null when nothing is loaded; UnloadBackup disposes and clears
    /// it before each load, after a successful restore and on Dispose.
    /// </summary>
    [ObservableProperty]
    private ClonePackage _clonePackage;

    [ObservableProperty]
    private ObservableCollection<BackupHostViewModel> _backupContentItems;

    [ObservableProperty]
    [CustomRequired]
    [NotifyDataErrorInfo]
    private RestoreOptionInputViewModel _restoreOptionInputViewModel;

    private static readonly Serilog.ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private DialogService DialogService { get; }

    private InstallerConfigsProvider InstallerConfigsProvider { get; }

    private IWatchdogService WatchdogService { get; }

    private CloneService CloneService { get; }

    public RestoreBackupViewModel(
        DialogService dialogService,
        InstallerConfigsProvider installerConfigsProvider,
        IWatchdogService watchdogService,
        RestoreOptionInputViewModel restoreOptionInputViewModel,
        CloneService cloneService)
    {
        DialogService = dialogService;
        InstallerConfigsProvider = installerConfigsProvider;
        WatchdogService = watchdogService;
        CloneService = cloneService;
        RestoreOptionInputViewModel = restoreOptionInputViewModel;
    }

    public override async Task OnActivateAsync(CancellationToken ct = default)
    {
        await base.OnActivateAsync(ct);

        await CheckAnyServiceInstalledAsync();
    }

    private async Task CheckAnyServiceInstalledAsync()
    {
        var installedServices = await WatchdogService.GetConnectServicesAsync();

        // For example, one installed service gives a count of 1, so the tab is disabled and no
        // restore is offered over an existing installation.
        IsEnabled = installedServices.Count == 0;
    }

    [RelayCommand]
    public async Task BrowseBackupLocationAsync()
    {
        // The default clone folder is used until a location has been chosen.
        var initialPath = string.IsNullOrEmpty(BackupLocation)
            ? InstallerUiConstants.DefaultCloneFolderPath
            : BackupLocation;

        var path = await ((TopLevel)App.MainWindow).StorageProvider.OpenFilePickerAsync(
            Translation("Backup_ChooseFolder_Title"),
            [AdminUtilityConstants.BackupExtensionFilter, FilePickerFileTypes.All],
            initialPath);

        // An empty result means the picker was cancelled, so the previous location is kept.
        if (!string.IsNullOrEmpty(path))
        {
            BackupLocation = path;
        }
    }

    [RelayCommand]
    public async Task LoadBackupAsync()
    {
        // The required location and password are checked before anything touches the shared
        // configs.
        ValidateAllProperties();

        if (HasErrors)
        {
            return;
        }

        SetBusy(true);
        // Releases the previous package first and also resets the selection, description and host
        // list.
        UnloadBackup();

        try
        {
            var configs = InstallerConfigsProvider.Configs;
            // This mutates the shared configs instance in place, and prefill and restore later
            // read the same object.
            configs.ConfigureForRestoreBackup(BackupLocation, BackupPassword, Description);

            ClonePackage = await CloneConfigurationValidation.ValidateExistingBackupReadableAsync(configs);
            var context = ClonePackage.Context;

            Log.Information("Loaded backup version {ContextCommonProductVersion}", context.CommonProductVersion);

            // The description typed by the user is replaced with the one stored in the manifest.
            Description = context.Manifest.Description;
            BackupContentItems = new ObservableCollection<BackupHostViewModel>(BackupHostViewModel.Create(context));

            // If the manifest has no hosts, FirstOrDefault yields a default pair with a null key,
            // so the selection becomes empty and the prefill below returns at once.
            SelectedInstance = context.Manifest.Hosts.FirstOrDefault().Key ?? string.Empty;
            await PrefillRestoreInputModelAsync(InstallerConfigsProvider.Configs, ClonePackage.Context, SelectedInstance);

            SetBusy(false);
        }
        catch (Exception ex)
        {
            // Busy is cleared in each branch separately so the error dialog is not shown behind a
            // busy state.
            SetBusy(false);
            var message = Translation("Backup_InvalidArchive");
            Log.Error(ex, "{ErrorMessage}", message);
            await DialogService.ShowErrorMessageBoxAsync(message, ex);
        }
    }

    private void UnloadBackup()
    {
        try
        {
            // UI state is reset only when a package was actually loaded.
            if (ClonePackage is not null)
            {
                SelectedInstance = string.Empty;
                Description = string.Empty;
                BackupContentItems = new ObservableCollection<BackupHostViewModel>();
                ClonePackage.Dispose();
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to dispose clone package");
        }
        finally
        {
            // The reference is cleared even when Dispose throws, so a failed package is never
            // disposed a second time.
            ClonePackage = null;
        }
    }

    [RelayCommand]
    public async Task SelectInstanceToRestoreAsync(string instance)
    {
        SelectedInstance = instance;
        // With no package loaded, only the selection changes.
        if (ClonePackage is not null)
        {
            Log.Information("Populating InstallerConfigs from clone");

            SetBusy(true);
            await PrefillRestoreInputModelAsync(InstallerConfigsProvider.Configs, ClonePackage.Context, instance);
            SetBusy(false);
        }
    }

    private async Task PrefillRestoreInputModelAsync(
        InstallerConfigs configs,
        CloneContext context,
        string selectedInstance)
    {
        // An empty instance, such as a backup with no hosts, skips prefilling.
        if (string.IsNullOrEmpty(selectedInstance))
        {
            return;
        }

        try
        {
            // The clone configs are loaded on the thread pool so the UI stays responsive; Prefill
            // then continues after the await.
            await Task.Run(
                () =>
                {
                    configs.LoadConfigsFromClone(selectedInstance, context);
                });

            RestoreOptionInputViewModel.Prefill(configs, context);
        }
        catch (Exception e)
        {
            // Prefill failures are only logged; no dialog is shown and the loaded backup stays in
            // place.
            Log.Error(e, "Failed to prefill with information from the backup");
        }
    }

    /// <summary>
    /// Concurrent executions are off, so a second click cannot start a parallel restore while one
    /// is running.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    public async Task RestoreBackupAsync()
    {
        // Both models are validated before the check so that all of their errors surface together.
        RestoreOptionInputViewModel.ValidateAllProperties();
        ValidateAllProperties();

        if (HasErrors || RestoreOptionInputViewModel.HasErrors)
        {
            return;
        }

        try
        {
            // A failed connection test is turned into an exception so it reaches the same error
            // dialog as validation failures.
            if (RestoreOptionInputViewModel.NeedsSqlInput)
            {
                var connectionVm = RestoreOptionInputViewModel.DatabaseConnectionViewModel;
                await connectionVm.TestConnectionCommand.ExecuteAsync(null);
                if (!connectionVm.TestSuccess)
                {
                    throw new Exception(connectionVm.TestMessage);
                }
            }

            var mergedConfigs = InstallerConfigsProvider.Configs;
            RestoreOptionInputViewModel.SaveToInstallerConfigs(mergedConfigs);
            // The install mode is set to restore before the final validation against the package.
            mergedConfigs.SetupMethod = InstallMode.Restore;

            await CloneConfigurationValidation.ValidateForRestoreAsync(mergedConfigs, ClonePackage);
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to restore backup");
            await DialogService.ShowErrorMessageBoxAsync(Translation("Backup_FailedToProceed"), e);
            return;
        }

        // The step dialog is built only after every check has passed.
        var dialogContent = new CloneStepsViewModel(WatchdogService, InstallerConfigsProvider, CloneService)
        {
            Title = Translation("Clone_RestoreBackupTitle"),
        };

        await dialogContent.InitAsync(ClonePackage);
        await DialogService.ShowContentDialogAsync(dialogContent.Title, dialogContent);

        // A missing result counts as failure, which keeps the backup loaded so the user can try
        // again.
        if (dialogContent.ResultViewModel?.Success ?? false)
        {
            UnloadBackup();
            // After a successful restore the services exist, so this check disables the tab.
            await CheckAnyServiceInstalledAsync();
        }
    }

    public override void Dispose()
    {
        // The clone package is released before the base class cleanup runs.
        UnloadBackup();

        base.Dispose();
    }
}
