/*
 * View model for a dialog that creates, updates or restores a system clone archive, picking the
 * operation from the configured setup method. InitAsync must run first: it loads the watchdog's
 * services, drops those whose name starts with a fixed prefix, builds the component list shown to
 * the user and, for update or restore, stores the clone package the later steps need. The primary
 * action starts the chosen operation on a background task and returns at once. Cancellation goes
 * through a shared CancellationTokenSource, progress text is marshalled to the UI thread, and the
 * result banner reports success or failure.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Cloning;
using System.Collections.ObjectModel;
using System.Reflection;
using Path = System.IO.Path;

namespace Dratavo.Connect.AdminUtility.Features.SystemClone;

public partial class CloneStepsViewModel : ViewModelBase, Dialog.IDialogContentViewModel
{
    /// <summary>
    /// Logger typed by the declaring class, which is found through reflection on the current
    /// method.
    /// </summary>
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);
    /// <summary>
    /// Filled by InitAsync and read by the stop loops in the create and update operations, so those
    /// operations depend on InitAsync having completed.
    /// </summary>
    private List<ServiceDescription> Services { get; set; } = null!;

    /// <summary>
    /// Each operation replaces this with a fresh source and disposes it in its finally block
    /// without clearing the field, so a later cancel can reach a disposed source.
    /// </summary>
    private CancellationTokenSource? _cts;


    public string Title { get; set; } = null!;

    [ObservableProperty]
    private string _primaryActionText = App.Translation("Dialog_StartBtn");

    [ObservableProperty]
    private bool? _primaryActionEnabled = true;

    /// <summary>
    /// The dialog's primary button runs InitiateProcessAsync, which completes with false right away
    /// while the real work continues in the background.
    /// </summary>
    public Func<Task<bool>> PrimaryActionAsync => InitiateProcessAsync;

    [ObservableProperty]
    private string _closeActionText = App.Translation("Dialog_CancelBtn");

    public Func<Task> CloseActionAsync => CancelProcessAsync;

    [ObservableProperty]
    private bool _isLoading;

    /// <summary>
    /// Throws for any setup method other than the three clone modes, so it is only usable once the
    /// configuration holds one of them.
    /// </summary>
    public string Subtitle => InstallerConfigsProvider.Configs.SetupMethod switch
    {
        InstallMode.CreateBackup or InstallMode.UpdateBackup => App.Translation("CloneProgress_CreateSubtitle"),
        InstallMode.RestoreBackup => App.Translation("CloneProgress_RestoreSubtitle"),
        _ => throw new ArgumentOutOfRangeException()
    };

    /// <summary>
    /// Turned off only while a restore is running and turned back on in that method's finally
    /// block.
    /// </summary>
    public bool IsCancellable { get; set; } = true;

    public ClonePackage? ClonePackage { get; set; }
    private IWatchdogService WatchdogService { get; }
    private InstallerConfigsProvider InstallerConfigsProvider { get; }
    private CloneService CloneService { get; }


    [ObservableProperty]
    private string _progressMsg = null!;

    [ObservableProperty]
    private ObservableCollection<string> _availableComponents = null!;

    [ObservableProperty]
    private CloneCompleteBannerViewModel _resultViewModel = new();

    public CloneStepsViewModel(IWatchdogService watchdogService,
        InstallerConfigsProvider installerConfigsProvider, CloneService cloneService)
    {
        WatchdogService = watchdogService;
        InstallerConfigsProvider = installerConfigsProvider;
        CloneService = cloneService;
    }

    /// <summary>
    /// Example: CreateBackup with services A and B yields "Database backups", A, B; UpdateBackup
    /// yields only A and B; RestoreBackup lists the selected machine's components, preceded by the
    /// database entry only when the package context says SQL backups are restored for that machine.
    /// </summary>
    public async Task InitAsync(ClonePackage? clonePackage = null)
    {
        var services = (await WatchdogService.GetConnectServicesAsync()).Values;
        Services = services.Where(x => !x.ServiceName.StartsWith("SOTICONNECTSIM")).ToList();

        var components = new List<string>();
        switch (InstallerConfigsProvider.Configs.SetupMethod)
        {
            case InstallMode.CreateBackup:
                components.Add("Database backups");
                components.AddRange(Services.Select(x => x.DisplayName));
                break;
            case InstallMode.UpdateBackup:
                // Update and restore cannot proceed without a package, but by this point the
                // service list has already been loaded and stored.
                ArgumentNullException.ThrowIfNull(clonePackage);
                ClonePackage = clonePackage;
                components.AddRange(Services.Select(x => x.DisplayName));
                break;
            case InstallMode.RestoreBackup:
                ArgumentNullException.ThrowIfNull(clonePackage);
                ClonePackage = clonePackage;
                var context = clonePackage.Context;
                var selectedMachineName = InstallerConfigsProvider.Configs.SelectedInstanceToRestore;
                if (context.IsRestoringSqlBackups(selectedMachineName))
                {
                    components.Add("Database backups");
                }

                components.AddRange(context.GetComponentsByMachineName(selectedMachineName)
                    .Select(x => x.DisplayName));
                break;
            default:
                throw new InvalidOperationException("Unexpected mode");
        }

        // The whole collection is replaced in one assignment, so the bound list gets a single
        // property-change notification instead of one per item.
        AvailableComponents = new ObservableCollection<string>(components);
    }

    /// <summary>
    /// The operation task is discarded, so each operation method catches its own exceptions and
    /// reports them through HandleError instead of letting them surface here.
    /// </summary>
    public Task<bool> InitiateProcessAsync()
    {
        IsLoading = true;
        PrimaryActionEnabled = false;
        ResultViewModel.IsVisible = false;

        switch (InstallerConfigsProvider.Configs.SetupMethod)
        {
            case InstallMode.CreateBackup:
                _ = Task.Run((async () => await CreateBackupAsync()));
                break;
            case InstallMode.UpdateBackup:
                _ = Task.Run((async () => await AppendBackupAsync()));
                break;
            case InstallMode.RestoreBackup:
                _ = Task.Run((async () => await RestoreBackupAsync()));
                break;
            default:
                // Loading and button state are restored before throwing so the dialog is not left
                // stuck in its busy state.
                IsLoading = false;
                PrimaryActionEnabled = true;
                throw new ArgumentOutOfRangeException();
        }

        return Task.FromResult(false);
    }

    /// <summary>
    /// Only signals the current token. Nothing happens if no operation has created a source yet.
    /// </summary>
    public async Task CancelProcessAsync()
    {
        try
        {
            if (_cts != null)
            {
                await _cts.CancelAsync();
            }
        }
        catch (ObjectDisposedException)
        {
            Log.Warning("Already cancelled");
        }
    }

    private async Task CreateBackupAsync()
    {
        try
        {
            _cts = new CancellationTokenSource();
            var configs = InstallerConfigsProvider.Configs;
            // The disk-space check runs before admin utilities are closed or services stopped, so
            // a shortage fails before any of those steps run.
            CheckSpaceThrowError(configs);

            if (!ProcessManagement.TryCloseWindowsAdminUtils(3))
            {
                // The translated warning's format placeholder is filled with an empty string.
                var errMsg = string.Format(App.Translation("Warning_FailedToCloseWindowsAdminUtilities"), string.Empty);
                throw new InstallerBaseException(InstallerErrorCode.FailedToCloseWindowsAdminUtils, errMsg);
            }

            Log.Debug("Setting maintenance time if needed");
            // Item1 of the tuple returned for the management server entry is used as the
            // connection string.
            await SQLHelper.DefineMaintenanceTimeForBossAsync(InstallerConfigsProvider.Configs.GetConnectionStringFromConfig("DratavoConnectManagementServer").Item1, 300);
            //Stopping services
            foreach (var service in Services)
            {
                // Cancellation is checked between service stops; a stop that has already begun is
                // not interrupted.
                _cts.Token.ThrowIfCancellationRequested();
                // Invoke blocks this background thread until the UI thread has updated the
                // message, keeping messages in order.
                Dispatcher.UIThread.Invoke(() => ProgressMsg = App.Translation("Common_StoppingService", service.DisplayName));
                WatchdogService.StopService(service.ServiceName);
            }

            _cts.Token.ThrowIfCancellationRequested();
            await CloneService.CreateCloneAsync(InstallerConfigsProvider.Configs, UpdateProgressMsg, _cts.Token);

            // The banner shows the full archive path and the encryption key taken from the
            // configuration.
            ResultViewModel.BackupSuccess(
                Path.Combine(configs.CloneArchivePath, configs.CloneArchiveName),
                configs.CloneArchiveEncryptionKey);
            // The close button text changes only on success; on failure the primary button becomes
            // Retry instead.
            CloseActionText = App.Translation("Dialog_CloseBtn");
            Log.Information("Backup completed");
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to create backup");
            HandleError(e.Message);
        }
        finally
        {
            // Runs on success, failure and cancellation alike, so the busy indicator always
            // clears.
            IsLoading = false;
            _cts?.Dispose();
        }
    }

    /// <summary>
    /// Application-file space is checked before database space, so when both are short only the
    /// application-file message is thrown. Returns without checking either when the overall result
    /// reports enough space.
    /// </summary>
    private void CheckSpaceThrowError(InstallerConfigs configs)
    {
        var spaceCheckResult = SpaceCheckHelper.CheckIfSufficientSpaceAvailable(configs);

        if (spaceCheckResult.HasEnoughSpace)
        {
            return;
        }

        if (!spaceCheckResult.EnoughSpaceForAppFiles)
        {
            var directoryForAppFiles = App.Translation("NotEnoughSpace_InInstallationDirectory");
            var errMsgForAppFiles = App.Translation("Warning_NotEnoughDiskSpace",
                       directoryForAppFiles, spaceCheckResult.RequiredAppFilesSpaceAsString,
                       spaceCheckResult.AvailableAppFilesSpaceAsString, spaceCheckResult.DriveNameAppFiles);
            throw new InstallerBaseException(InstallerErrorCode.NotEnoughDiskSpace,
                    errMsgForAppFiles);
        }

        if (!spaceCheckResult.EnoughSpaceForDb)
        {
            //Db
            var directoryForDb = App.Translation("NotEnoughSpace_ForDatabase");
            var errMsgForDb = App.Translation("Warning_NotEnoughDiskSpace", directoryForDb,
                    spaceCheckResult.RequiredDbSpaceAsString, spaceCheckResult.AvailableDbSpaceAsString,
                    spaceCheckResult.DriveNameDb);
            throw new InstallerBaseException(InstallerErrorCode.NotEnoughDiskSpace,
                    errMsgForDb);
        }
    }

    public async Task AppendBackupAsync()
    {
        try
        {
            _cts = new CancellationTokenSource();
            var configs = InstallerConfigsProvider.Configs;
            CheckSpaceThrowError(configs);

            if (!ProcessManagement.TryCloseWindowsAdminUtils(3))
            {
                var errMsg = string.Format(App.Translation("Warning_FailedToCloseWindowsAdminUtilities"), string.Empty);
                throw new InstallerBaseException(InstallerErrorCode.FailedToCloseWindowsAdminUtils, errMsg);
            }

            //Stopping services
            foreach (var service in Services)
            {
                _cts.Token.ThrowIfCancellationRequested();
                Dispatcher.UIThread.Invoke(() => ProgressMsg = App.Translation("Common_StoppingService", service.DisplayName));
                WatchdogService.StopService(service.ServiceName);
            }
            _cts.Token.ThrowIfCancellationRequested();
            
            // Passes the default token, so once the clone update begins a cancel request no longer
            // reaches it; cancellation only takes effect during the service stop loop.
            await CloneService.UpdateCloneAsync(InstallerConfigsProvider.Configs, ClonePackage!, UpdateProgressMsg, default);
            // No encryption key is passed to the banner after an update, unlike after a create.
            ResultViewModel.BackupSuccess(
                Path.Combine(configs.CloneArchivePath, configs.CloneArchiveName),
                null);
            CloseActionText = App.Translation("Dialog_CloseBtn");
            Log.Information("Backup completed");
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to update backup");
            HandleError(e.Message);
        }
        finally
        {
            IsLoading = false;
            _cts?.Dispose();
        }
    }

    public async Task RestoreBackupAsync()
    {
        try
        {
            // The flag is cleared first so the dialog treats the restore as not cancellable for
            // its whole run.
            IsCancellable = false;
            _cts = new CancellationTokenSource();
            var configs = InstallerConfigsProvider.Configs;
            CheckSpaceThrowError(configs);

            if (!ProcessManagement.TryCloseWindowsAdminUtils(3))
            {
                var errMsg = string.Format(App.Translation("Warning_FailedToCloseWindowsAdminUtilities"), string.Empty);
                throw new InstallerBaseException(InstallerErrorCode.FailedToCloseWindowsAdminUtils, errMsg);
            }

            // This method stops no services itself before handing the package and token to the
            // clone service.
            _cts.Token.ThrowIfCancellationRequested();
            await CloneService.RestoreCloneAsync(configs, ClonePackage!, UpdateProgressMsg, _cts.Token);
            ResultViewModel.RestoreSuccess();
            CloseActionText = App.Translation("Dialog_CloseBtn");
            Log.Information("Restore completed");
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to restore backup");
            HandleError(e.Message);
        }
        finally
        {
            IsCancellable = true;
            IsLoading = false;
            _cts?.Dispose();
        }
    }

    /// <summary>
    /// Progress callback handed to the clone service; the notification type is ignored and every
    /// message is logged at debug level before being shown.
    /// </summary>
    private void UpdateProgressMsg(string msg, NotificationTypeId e)
    {
        Log.Debug("{ProgressMsg}", msg);
        Dispatcher.UIThread.Invoke((() => ProgressMsg = msg));
    }

    /// <summary>
    /// Re-enables the primary button as Retry so the user can start the same operation again; the
    /// calling operation's finally block clears the loading state.
    /// </summary>
    private void HandleError(string errorMsg)
    {
        PrimaryActionEnabled = true;
        PrimaryActionText = App.Translation("Dialog_RetryBtn");
        ResultViewModel.Error(errorMsg);
    }
}
