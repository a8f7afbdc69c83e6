/*
 * Drives a clone dialog that creates, appends to or restores a system clone package, depending on
 * the configured setup method. InitAsync must run first: it loads the watchdog services and builds
 * the component list shown to the user. The dialog's primary action then starts the mode's worker
 * on a background task. Each worker checks disk space, closes the admin utilities, stops services
 * when it is backing up, and calls the clone service. Progress text is marshalled to the UI
 * thread, and the worker ends by showing either a success banner or a Retry button with the error.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using Dratavo.IoT.AdminUtility.Dialog;
using Dratavo.IoT.AdminUtility.ViewModels;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Cloning;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.Services;
using Dratavo.IoT.Installer.Common.Services.Cloning;

namespace Dratavo.IoT.AdminUtility.Features.SystemClone;

public partial class CloneStepsViewModel(
    IWatchdogService  watchdogService ,
    InstallerConfigsProvider installerConfigsProvider,
    CloneService cloneService) : ViewModelBase, IDialogContentViewModel
{
    /// <summary>
    /// Static logger named after the declaring type.
    /// </summary>
    private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// Created anew by each worker run and disposed in its finally block without being cleared, so
    /// a later cancel can reach an already disposed source.
    /// </summary>
    private CancellationTokenSource? _cts;
    public  string                   Title { get; set; }

    /// <summary>
    /// Changed to the Retry label by HandleError after a failed run.
    /// </summary>
    [ObservableProperty]
    private string? _primaryActionText = App.Translation("Dialog_StartBtn");

    [ObservableProperty]
    private bool? _primaryActionEnabled = true;

    /// <summary>
    /// Switched to the Close label once a backup or restore succeeds.
    /// </summary>
    [ObservableProperty]
    private string? _closeActionText = App.Translation("Dialog_CancelBtn");

    [ObservableProperty]
    private bool _isLoading;

    [ObservableProperty]
    private string _progressMsg;

    [ObservableProperty]
    private ObservableCollection<string> _availableComponents;

    /// <summary>
    /// Banner that shows the outcome; it is hidden when a run starts and filled by BackupSuccess,
    /// RestoreSuccess or Error.
    /// </summary>
    [ObservableProperty]
    private CloneCompleteBannerViewModel _resultViewModel = new();

    /// <summary>
    /// The dialog host uses these delegates to run the Start and Cancel buttons.
    /// </summary>
    public Func< Task<bool>> PrimaryActionAsync => InitiateProcessAsync;

    public Func< Task> CloseActionAsync => CancelProcessAsync;

    #region dependencies

    /// <summary>
    /// Set only by InitAsync; a worker that starts before InitAsync has run fails on its
    /// stop-services loop, and that failure is reported through HandleError.
    /// </summary>
    private List<ServiceDescription> Services { get; set; }

    /// <summary>
    /// Backup and append share the create subtitle. Reading this property in any other setup method
    /// throws.
    /// </summary>
    public string Subtitle => installerConfigsProvider.Configs.SetupMethod switch
    {
        InstallMode.WizardCloneBackup => App.Translation("CloneProgress_CreateSubtitle"),
        InstallMode.WizardCloneAppend => App.Translation("CloneProgress_CreateSubtitle"),
        InstallMode.WizardCloneRestore => App.Translation("CloneProgress_RestoreSubtitle"),
        _ => throw new ArgumentOutOfRangeException()
    };


    public ClonePackage? ClonePackage { get; set; }
    /// <summary>
    /// Cleared for the whole restore run and set back in its finally block.
    /// </summary>
    public bool          IsCancellable { get; set; } = true;

    #endregion

    /// <summary>
    /// Builds the component list from the setup method. Append and restore require a package, which
    /// is stored for the worker. Backup ignores the argument.
    /// </summary>
    public async Task InitAsync(ClonePackage? clonePackage = null)
    {
        var services = await watchdogService.GetConnectServicesAsync();

        // Services whose name starts with the given prefix are excluded both from the list and
        // from the stop loops.
        Services = [
            ..services
                .Values
                .Where(x => !x.ServiceName.StartsWith("SOTICONNECTSIM"))

        ];

        var availableComponents = new List<string>();

        switch (installerConfigsProvider.Configs.SetupMethod)
        {
            case InstallMode.WizardCloneBackup:
                // Backup always lists database backups first, followed by every remaining service.
                availableComponents.Add("Database backups"); //Hard coded for now
                availableComponents.AddRange(Services.Select(x => x.DisplayName));
                break;
            case InstallMode.WizardCloneAppend:
                ArgumentNullException.ThrowIfNull(clonePackage);
                ClonePackage = clonePackage;
                availableComponents.AddRange(Services.Select(x => x.DisplayName));
                break;
            // Restore lists what the package holds for the machine selected in the configs. For
            // example, if that machine has SQL backups and components A and B, the list is
            // "Database backups", "A", "B".
            case InstallMode.WizardCloneRestore:
                ArgumentNullException.ThrowIfNull(clonePackage);
                ClonePackage = clonePackage;

                var context = clonePackage.Context;
                var machineName = installerConfigsProvider.Configs.SelectedInstanceToRestore;

                if (context.IsRestoringSqlBackups(machineName))
                {
                    availableComponents.Add("Database backups"); //Hard coded for now
                }

                availableComponents.AddRange(context.GetComponentsByMachineName(machineName).Select(x => x.DisplayName));
                break;
            default:
                throw new InvalidOperationException("Unexpected mode");
        }

        // Replaced as a whole collection so the bound view gets a single property change.
        AvailableComponents = new ObservableCollection<string>(availableComponents);
    }

    /// <summary>
    /// Disables the Start button and shows loading, then starts the worker without awaiting it. The
    /// worker reports its own outcome through the bound properties.
    /// </summary>
    public Task<bool> InitiateProcessAsync()
    {
        IsLoading = true;
        PrimaryActionEnabled = false;
        ResultViewModel.IsVisible = false;

        switch (installerConfigsProvider.Configs.SetupMethod)
        {
            case InstallMode.WizardCloneBackup:
                // The worker's task is discarded, so exceptions must be caught inside the worker,
                // and each worker does catch them.
                _ = Task.Run(async () => await CreateBackupAsync());
                break;
            case InstallMode.WizardCloneAppend:
                _ = Task.Run(async () => await AppendBackupAsync());
                break;
            case InstallMode.WizardCloneRestore:
                _ = Task.Run(async () => await RestoreBackupAsync());
                break;
            default:
                // Restores the button state before throwing so that the dialog does not stay stuck
                // in loading.
                IsLoading = false;
                PrimaryActionEnabled = true;
                throw new ArgumentOutOfRangeException();
        }

        return Task.FromResult(false); // do not cancel
    }

    public async Task CancelProcessAsync()
    {
        try
        {
            // With no run in progress _cts is null and nothing happens. After a run it is
            // disposed, which raises the exception handled below.
            if(_cts?.CancelAsync() is { } cancel)
            {
               await cancel;
            }
        }
        catch (ObjectDisposedException)
        {

            Log.Warning("Already cancelled");
        }


    }

    /// <summary>
    /// Checks run in order: space, admin utilities, maintenance time, stopping services, then the
    /// clone itself. Any throw skips the remaining steps and goes to HandleError.
    /// </summary>
    private async Task CreateBackupAsync()
    {
        try
        {
            _cts = new CancellationTokenSource();

            var config = installerConfigsProvider.Configs;

            // The out values feed the translated warning: the archive path, the free space and the
            // space needed.
            if (!Installer.Common.Installer.CheckIfSufficientSpaceAvailable(config, out var availableSpace, out var cloneNecessarySpace, out var cloneArchivePath))
            {
                var warningMessage = App.Translation("Warning_NotEnoughDiskSpace", [cloneArchivePath, availableSpace, cloneNecessarySpace]);
                throw new InstallerBaseException(InstallerErrorCode.NotEnoughSpaceAvailableToClone, warningMessage);
            }

            if (!ProcessManagement.TryCloseWindowsAdminUtils())
            {
                // The format placeholder is filled with an empty string.
                var message = string.Format(App.Translation("Warning_FailedToCloseWindowsAdminUtilities"), string.Empty);
                throw new InstallerBaseException(InstallerErrorCode.FailedToExecutePreInstallValidation, message);
            }

            Log.Debug("Setting maintenance time if needed");
            // Backup alone sets the maintenance time, using the connection string named
            // DratavoConnectManagementServer from the configs.
            await SQLHelper.DefineMaintenanceTimeForBossAsync(InstallerExtras.GetConnectionStringFromConfig(installerConfigsProvider.Configs, "DratavoConnectManagementServer").connectionString);

            // shutdown services

            foreach (var servicesValue in Services)
            {
                // Cancellation is checked between services, so a service already being stopped is
                // allowed to finish stopping.
                _cts.Token.ThrowIfCancellationRequested();

                // Invoke blocks this background thread until the UI thread has applied the text.
                Dispatcher.UIThread.Invoke(() => ProgressMsg = App.Translation("Common_StoppingService", servicesValue.DisplayName));

                watchdogService.StopService(servicesValue.ServiceName);
            }

            _cts.Token.ThrowIfCancellationRequested();

            // The callback is invoked on this worker thread, and UpdateProgressMsg moves the text
            // to the UI thread.
            await cloneService.CreateCloneAsync(
                installerConfigsProvider.Configs,
                UpdateProgressMsg!,
                _cts.Token);
            // The banner gets the full archive path and the encryption key from the configs.
            ResultViewModel.BackupSuccess(Path.Combine(config.CloneArchivePath, config.CloneArchiveName), config.CloneArchiveEncryptionKey);
            CloseActionText = App.Translation("Dialog_CloseBtn");

            Log.Information("Backup completed");
        }
        catch (Exception ex)
        {
            // The exception message reaches the user through the banner.
            Log.Error(ex, "Failed to create backup");
            HandleError(ex.Message);
        }
        finally
        {
            // Runs on success, failure or cancellation, so the loading indicator always clears.
            IsLoading = false;
            _cts?.Dispose();
        }
    }

    /// <summary>
    /// Mirrors CreateBackupAsync, but it needs the package stored by InitAsync and does not set the
    /// maintenance time.
    /// </summary>
    public async Task AppendBackupAsync()
    {
        try
        {
            _cts = new CancellationTokenSource();

            var config = installerConfigsProvider.Configs;

            if (!Installer.Common.Installer.CheckIfSufficientSpaceAvailable(config, out var availableSpace, out var cloneNecessarySpace, out var cloneArchivePath))
            {
                var warningMessage = App.Translation("Warning_NotEnoughDiskSpace", [cloneArchivePath, availableSpace, cloneNecessarySpace]);
                throw new InstallerBaseException(InstallerErrorCode.NotEnoughSpaceAvailableToClone, warningMessage);
            }

            if (!ProcessManagement.TryCloseWindowsAdminUtils())
            {
                var message = string.Format(App.Translation("Warning_FailedToCloseWindowsAdminUtilities"), string.Empty);
                throw new InstallerBaseException(InstallerErrorCode.FailedToExecutePreInstallValidation, message);
            }

            // shutdown services

            foreach (var servicesValue in Services)
            {
                _cts.Token.ThrowIfCancellationRequested();

                Dispatcher.UIThread.Invoke(() => ProgressMsg = App.Translation("Common_StoppingService", servicesValue.DisplayName));

                watchdogService.StopService(servicesValue.ServiceName);
            }

            _cts.Token.ThrowIfCancellationRequested();

            await cloneService.UpdateCloneAsync(
                installerConfigsProvider.Configs,
                ClonePackage!,
                UpdateProgressMsg!,
                CancellationToken.None);

            // Passes no encryption key for an appended package.
            ResultViewModel.BackupSuccess(
                Path.Combine(config.CloneArchivePath, config.CloneArchiveName),
                null);
            CloseActionText = App.Translation("Dialog_CloseBtn");

            Log.Information("Backup completed");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to update backup");
            HandleError(ex.Message);
        }
        finally
        {
            IsLoading = false;
            _cts?.Dispose();
        }
    }

    /// <summary>
    /// Does not stop any services itself, and it blocks cancellation of the dialog while it runs.
    /// </summary>
    public async Task RestoreBackupAsync()
    {
        try
        {
            IsCancellable = false;

            _cts = new CancellationTokenSource();

            var config = installerConfigsProvider.Configs;

            if (!Installer.Common.Installer.CheckIfSufficientSpaceAvailable(config, out var availableSpace, out var cloneNecessarySpace, out var cloneArchivePath))
            {
                var warningMessage = App.Translation("Warning_NotEnoughDiskSpace", [cloneArchivePath, availableSpace, cloneNecessarySpace]);
                throw new InstallerBaseException(InstallerErrorCode.NotEnoughSpaceAvailableToClone, warningMessage);
            }

            if (!ProcessManagement.TryCloseWindowsAdminUtils())
            {
                var message = string.Format(App.Translation("Warning_FailedToCloseWindowsAdminUtilities"), string.Empty);
                throw new InstallerBaseException(InstallerErrorCode.FailedToExecutePreInstallValidation, message);
            }

            // This is the only cancellation check before the restore call.
            _cts.Token.ThrowIfCancellationRequested();

            await cloneService.RestoreCloneAsync(
                config,
                ClonePackage!,
                UpdateProgressMsg!,
                _cts.Token);
            ResultViewModel.RestoreSuccess();
            CloseActionText = App.Translation("Dialog_CloseBtn");

            Log.Information("Restore completed");
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to restore backup");
            HandleError(ex.Message);
        }
        finally
        {
            IsCancellable = true;
            IsLoading = false;
            _cts?.Dispose();
        }
    }

    /// <summary>
    /// The notification type is ignored, and every message is logged at debug level and shown as
    /// plain text.
    /// </summary>
    private void UpdateProgressMsg(string msg, NotificationTypeId _)
    {
        Log.Debug("{ProgressMsg}", msg);

        Dispatcher.UIThread.Invoke(() => ProgressMsg = msg);
    }

    /// <summary>
    /// Leaves IsLoading alone because the callers' finally blocks reset it. Re-enabling the primary
    /// action lets the same mode run again.
    /// </summary>
    private void HandleError(string errorMsg)
    {
        PrimaryActionEnabled = true;
        PrimaryActionText = App.Translation("Dialog_RetryBtn");
        ResultViewModel.Error(errorMsg);
    }
}
