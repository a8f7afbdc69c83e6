/*
 * Backs the "Add to existing" tab, which loads an existing backup archive, lists what it holds per
 * host, and then runs the add-to-backup steps in a dialog. The tab is enabled only when the
 * watchdog reports at least one service. LoadBackupAsync checks the location and password, writes
 * them into the shared installer configs and gets a ClonePackage from validation. The package is
 * kept until the next load, a successful add, or Dispose releases it through UnloadBackup.
 * AddToBackupAsync sets the mode, description and skip-logs flag on the same configs before
 * passing the package to a CloneStepsViewModel shown as a dialog.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.AdminUtility.Extensions;
using Dratavo.Connect.AdminUtility.Validators;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Cloning;
using PageViewModelBase = Dratavo.Connect.AdminUtility.ViewModels.PageViewModelBase;

namespace Dratavo.Connect.AdminUtility.Features.SystemClone;

public partial class AddToBackupViewModel : PageViewModelBase, ITabViewModel
{
    private static readonly ILogger Log = new LazyLogger(MethodInfo.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Set on each activation, so the tab turns off again if the service count drops to zero.
    /// </summary>
    [ObservableProperty]
    private bool _isEnabled;

    /// <summary>
    /// Both required fields are checked by ValidateAllProperties before loading or adding.
    /// </summary>
    [ObservableProperty]
    [NotifyDataErrorInfo]
    [CustomRequired]
    private string _backupLocation;

    [ObservableProperty]
    [NotifyDataErrorInfo]
    [CustomRequired]
    private string _backupPassword;

    [ObservableProperty]
    private string _description;

    [ObservableProperty]
    private bool _skipLogs;

    /// <summary>
    /// Owned by this view model and disposed only through UnloadBackup.
    /// </summary>
    [ObservableProperty]
    private ClonePackage _clonePackage;

    [ObservableProperty]
    private ObservableCollection<BackupHostViewModel> _backupContentItems;

    public string TabName => "Add to existing";

    private DialogService DialogService { get; }

    private InstallerConfigsProvider InstallerConfigsProvider { get; }

    private CloneService CloneService { get; }

    private IWatchdogService WatchdogService { get; }

    private CloneConfigurationValidation CloneConfigurationValidation { get; }

    public AddToBackupViewModel(
        DialogService dialogService,
        InstallerConfigsProvider installerConfigsProvider,
        CloneService cloneService,
        IWatchdogService watchdogService,
        CloneConfigurationValidation cloneConfigurationValidation)
    {
        DialogService = dialogService;
        InstallerConfigsProvider = installerConfigsProvider;
        CloneService = cloneService;
        WatchdogService = watchdogService;
        CloneConfigurationValidation = cloneConfigurationValidation;
    }

    public override async Task OnActivateAsync(CancellationToken ct = default)
    {
        await base.OnActivateAsync(ct);

        var services = await WatchdogService.GetConnectServicesAsync();
        IsEnabled = services.Count > 0;
    }

    [RelayCommand]
    public async Task BrowseBackupLocationAsync()
    {
        // Starts the picker at the default clone folder when no location has been chosen yet.
        var backupFullPath = string.IsNullOrEmpty(BackupLocation)
            ? InstallerUiConstants.DefaultCloneFolderPath
            : BackupLocation;

        var path = await App.MainWindow.StorageProvider.OpenFilePickerAsync(
            browseTitle: App.Translation("Backup_ChooseFolder_Title"),
            filters: [ AdminUtilityConstants.BackupExtensionFilter, FilePickerFileTypes.All ],
            backupFullPath);

        // An empty result means the picker was cancelled, so the previous location is kept.
        if (!string.IsNullOrEmpty(path))
        {
            BackupLocation = path;
        }
    }

    [RelayCommand]
    public async Task LoadBackupAsync()
    {
        // Returns before SetBusy, so a validation failure leaves nothing to reset.
        ValidateAllProperties();
        if (HasErrors)
        {
            return;
        }

        SetBusy(true);

        // Dispose previous package if loading a new one
        UnloadBackup();

        try
        {
            var configs = InstallerConfigsProvider.Configs;
            // Must run before validation, which reads the backup path and password from these
            // configs.
            configs.ConfigureForUpdateBackup(BackupLocation, BackupPassword, Description);

            ClonePackage = await CloneConfigurationValidation.ValidateForBackupAsync(configs);
            var ctx = ClonePackage.Context;

            Log.Information("Loaded backup version {ContextCommonProductVersion}", ctx.CommonProductVersion);

            // Replaces any text the user typed with the description stored in the archive
            // manifest.
            Description = ctx.Manifest.Description;
            BackupContentItems = new ObservableCollection<BackupHostViewModel>(BackupHostViewModel.Create(ctx));
            SetBusy(false);
        }
        catch (Exception e)
        {
            // Busy is cleared before the dialog opens so the page is usable while the error is
            // shown; if validation threw, ClonePackage is still null from UnloadBackup.
            SetBusy(false);
            var message = App.Translation("Backup_InvalidArchive");
            Log.Error(e, "{ErrorMessage}", message);
            await DialogService.ShowErrorMessageBoxAsync(message, e);
        }
    }

    private void UnloadBackup()
    {
        try
        {
            // Fields are reset only when a package was loaded.
            if (ClonePackage is not null)
            {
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
            // Runs even when Dispose throws, so a package that failed to dispose is never disposed
            // again.
            ClonePackage = null;
        }
    }

    public override void Dispose()
    {
        UnloadBackup();

        base.Dispose();
    }

    /// <summary>
    /// Asynchronously adds components to the backup.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    public async Task AddToBackupAsync()
    {
        ValidateAllProperties();
        if (HasErrors)
        {
            return;
        }

        var configs = InstallerConfigsProvider.Configs;
        configs.SetupMethod = InstallMode.UpdateBackup;
        configs.CloneArchiveDescription = Description;
        configs.CloneSkipLogs = SkipLogs;

        var dialogContent = new CloneStepsViewModel(WatchdogService, InstallerConfigsProvider, CloneService);
        // The steps view model needs the loaded package before it is shown.
        await dialogContent.InitAsync(ClonePackage);
        dialogContent.Title = App.Translation("Clone_AddToBackupTitle");
        await DialogService.ShowContentDialogAsync(dialogContent.Title, dialogContent);

        // A missing result counts as failure; on success the package is released and the form is
        // cleared.
        if (dialogContent.ResultViewModel?.Success ?? false)
        {
            UnloadBackup();
        }
    }
}
