/*
 * Lets the user open an existing backup archive with its password, shows the hosts and components
 * it holds, and then runs an add-to-backup operation in a dialog. LoadBackupAsync first checks the
 * required fields and releases any earlier package. It then fills the shared installer configs and
 * validates the archive, which yields the ClonePackage this view model keeps. AddToBackupAsync
 * writes the mode, description and skip-logs flag into those same configs and hands the loaded
 * package to CloneStepsViewModel. The package is a disposable object owned here: UnloadBackup
 * releases it on reload, after a successful run and on Dispose.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using Dratavo.IoT.AdminUtility.Dialog;
using Dratavo.IoT.AdminUtility.Extensions;
using Dratavo.IoT.AdminUtility.Validators;
using Dratavo.IoT.AdminUtility.ViewModels;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.Services;
using Dratavo.IoT.Installer.Common.Services.Cloning;

namespace Dratavo.IoT.AdminUtility.Features.SystemClone;

public partial class AddToBackupViewModel : PageViewModelBase, ITabViewModel
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Set on each activation, and true only when the watchdog reports at least one connect
    /// service.
    /// </summary>
    [ObservableProperty] private bool _isEnabled;

    /// <summary>
    /// Both required fields are checked by ValidateAllProperties at the start of loading and
    /// adding, and any error stops either command.
    /// </summary>
    [NotifyDataErrorInfo]
    [CustomRequired]
    [ObservableProperty]
    private string? _backupLocation;

    [NotifyDataErrorInfo]
    [CustomRequired]
    [ObservableProperty]
    private string? _backupPassword;

    [ObservableProperty] private string? _description;

    [ObservableProperty] private bool _skipLogs;

    /// <summary>
    /// Holds the package returned by archive validation until UnloadBackup disposes it and clears
    /// it.
    /// </summary>
    [ObservableProperty] private ClonePackage? _clonePackage;

    [ObservableProperty] private ObservableCollection<BackupHostViewModel>? _backupContentItems;

    public string TabName => "Add to existing";

    private DialogService DialogService { get; }
    private InstallerConfigsProvider InstallerConfigsProvider { get; }
    private CloneService CloneService { get; }
    private IWatchdogService WatchdogService { get; }

    public AddToBackupViewModel(DialogService dialogService, InstallerConfigsProvider installerConfigsProvider,
        CloneService cloneService, IWatchdogService watchdogService)
    {
        DialogService = dialogService;
        InstallerConfigsProvider = installerConfigsProvider;
        CloneService = cloneService;
        WatchdogService = watchdogService;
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
        // The picker opens at the current location, or at the default clone folder when no
        // location is set yet.
        var folder = string.IsNullOrEmpty(BackupLocation)
            ? InstallerUiConstants.DefaultCloneFolderPath
            : BackupLocation;

        var file = await App.MainWindow.StorageProvider.OpenFilePickerAsync(
            App.Translation("Backup_ChooseFolder_Title"),
            [AdminUtilityConstants.BackupExtensionFilter, FilePickerFileTypes.All], folder);

        // A null or empty result, such as a cancelled picker, leaves the current location
        // unchanged.
        if (!string.IsNullOrEmpty(file))
        {
            BackupLocation = file;
        }
    }

    [RelayCommand]
    public async Task LoadBackupAsync()
    {
        ValidateAllProperties();

        if (HasErrors)
        {
            return;
        }

        SetBusy();
        // The previous package is released before loading, so a failed load leaves nothing stale
        // behind.
        UnloadBackup();

        try
        {
            var configs = InstallerConfigsProvider.Configs;
            // Fills the shared configs object, which AddToBackupAsync later reads and passes on
            // through the provider.
            configs.ConfigureForUpdateBackup(BackupLocation, BackupPassword, Description);

            var cloneContext = await configs.ValidateForBackupAsync();
            ClonePackage = cloneContext;

            var context = ClonePackage.Context;
            Log.Information("Loaded backup version {ContextCommonProductVersion}", context.CommonProductVersion);

            // Replaces whatever the user typed with the description stored in the archive's
            // manifest.
            Description = context.Manifest.Description;
            BackupContentItems = [..BackupHostViewModel.Create(context)];
            SetBusy(false);
        }
        catch (Exception ex)
        {
            // Busy is cleared before the error dialog is awaited, so the page is not left busy
            // while the message shows.
            SetBusy(false);

            var errorMessage = App.Translation("Backup_InvalidArchive");
            Log.Error(ex, "{ErrorMessage}", errorMessage);
            await DialogService.ShowErrorMessageBoxAsync(errorMessage, ex);
        }
    }

    private void UnloadBackup()
    {
        try
        {
            // When nothing is loaded, the description and item list are left as they are.
            if (ClonePackage != null)
            {
                Description = string.Empty;
                BackupContentItems = [];
                ClonePackage.Dispose();
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to dispose clone package");
        }
        finally
        {
            // Runs even if Dispose throws, so a later unload never disposes the same package
            // twice.
            ClonePackage = null;
        }
    }

    public override void Dispose()
    {
        UnloadBackup();
        base.Dispose();
    }

    /// <summary>
    /// Blocks a second run while the first one's dialog is still open.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    public async Task AddToBackupAsync()
    {
        ValidateAllProperties();

        if (HasErrors)
        {
            return;
        }

        // These settings must be written before the steps view model is built, because it receives
        // the same provider.
        InstallerConfigsProvider.Configs.SetupMethod = InstallMode.AddToBackup;
        InstallerConfigsProvider.Configs.CloneArchiveDescription = Description;
        InstallerConfigsProvider.Configs.CloneSkipLogs = SkipLogs;

        var dialogContent = new CloneStepsViewModel(WatchdogService, InstallerConfigsProvider, CloneService);
        await dialogContent.InitAsync(ClonePackage);
        dialogContent.Title = App.Translation("Clone_AddToBackupTitle");

        await DialogService.ShowContentDialogAsync(dialogContent.Title, dialogContent);

        // A missing result counts as failure, so the package stays loaded and the user can retry.
        if (dialogContent.ResultViewModel?.Success ?? false)
        {
            UnloadBackup();
        }
    }
}
