/*
 * Lets a user edit file store settings and apply them after confirmation. The constructor links
 * the input view model's change notifications to the apply command. Applying runs in this order:
 * validate the inputs, try to close the Windows admin utilities, ask for confirmation, then call
 * the utility service with the edited values and mark the inputs unchanged. Prefill copies the
 * loaded configs into the inputs, but only when they came from the database.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common.Services;
using static Dratavo.Connect.AdminUtility.App;

namespace Dratavo.Connect.AdminUtility.Features.SystemConfigs;

public partial class FsConfigSectionViewModel : ViewModelBase
{
    private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

    [ObservableProperty]
    private bool _isEnabled;

    [ObservableProperty]
    private FsConfigInputViewModel _fsConfigInputViewModel;

    private DialogService DialogService { get; }

    private UtilityService UtilityService { get; }

    private InstallerConfigsProvider InstallerConfigsProvider { get; }

    public FsConfigSectionViewModel(FsConfigInputViewModel fsConfigInputViewModel,
        DialogService dialogService,
        UtilityService utilityService,
        InstallerConfigsProvider installerConfigsProvider)
    {
        FsConfigInputViewModel = fsConfigInputViewModel;

        DialogService = dialogService;
        UtilityService = utilityService;
        InstallerConfigsProvider = installerConfigsProvider;

        // Forward notification to ApplyChangesCommand
        FsConfigInputViewModel.NotifyCanExecute(ApplyChangesCommand);
    }

    [RelayCommand(CanExecute = nameof(CanApplyChanges))]
    private async Task ApplyChangesAsync()
    {
        // Every field is validated before any dialog opens. If any error remains, the method stops
        // without changing anything.
        FsConfigInputViewModel.ValidateAllProperties(true);
        if (FsConfigInputViewModel.HasErrors)
        {
            return;
        }

        // If the other admin utilities cannot be closed, the user chooses whether to continue, and
        // declining cancels the apply.
        if (!ProcessManagement.TryCloseWindowsAdminUtils(3))
        {
            var message = string.Format(Translation("Warning_FailedToCloseWindowsAdminUtilities"),
                $"Proceed?");

            if (!await DialogService.AskConfirmWarningMessageBoxAsync("Warning", message))
            {
                return;
            }
        }

        var title = Translation("Fs_ChangeConfigTitle");
        var message2 = Translation("Fs_ChangeConfigConfirmMessage");
        // The callback receives setStatus and passes it to the service, so the dialog can show
        // progress while the configuration runs.
        if (await DialogService.AskConfirmActionAsync(title, message2, async setStatus =>
            {
                await UtilityService.ConfigureFileStoreServiceAsync(InstallerConfigsProvider.Configs,
                    InstallerConfigsProvider.Encryptor,
                    FsConfigInputViewModel.InstanceFqdn,
                    FsConfigInputViewModel.HttpAddress,
                    FsConfigInputViewModel.HttpsPort,
                    FsConfigInputViewModel.HttpPort,
                    FsConfigInputViewModel.LsHost,
                    FsConfigInputViewModel.LsPort,
                    FsConfigInputViewModel.FileStoreLocation,
                    FsConfigInputViewModel.RootCert,
                    FsConfigInputViewModel.HttpCert,
                    setStatus);
            }))
        {
            // This runs only after a confirmed apply. Clearing the changed state makes
            // CanApplyChanges false, which disables the command until the next edit.
            FsConfigInputViewModel.MarkAsPristine();
        }
    }

    /// <summary>
    /// The constructor forwards input changes here, so this check runs again as the user types.
    /// </summary>
    private bool CanApplyChanges()
    {
        return FsConfigInputViewModel.IsDirtyAndValid();
    }

    public void Prefill()
    {
        // Without configs loaded from the database, the inputs keep their current values.
        if (!InstallerConfigsProvider.IsLoadedFromDb)
        {
            return;
        }

        FsConfigInputViewModel.Prefill(InstallerConfigsProvider.Configs);
        // Prefilled values become the baseline, so apply stays disabled until the user edits
        // something.
        FsConfigInputViewModel.MarkAsPristine();
    }
}
