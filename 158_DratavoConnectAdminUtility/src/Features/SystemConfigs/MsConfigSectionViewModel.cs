/*
 * Applies a configuration section's input through a confirmed action. The input view model is
 * validated first. If other admin utilities cannot be closed, the user is asked whether to
 * continue. After a confirmation dialog, ConfigureManagementServiceAsync runs with the entered
 * values and the installer configs. Whether the apply command can run follows IsDirtyAndValid on
 * the input view model. Prefill copies configs loaded from the database into the input and marks
 * it pristine. GetLsConnStrDataProtectorAsync builds an LS connection string data protector from
 * the executable path of the SOTICONNECTLS service, found through the watchdog service.
 */
namespace Dratavo.Connect.AdminUtility.Features.SystemConfigs;

using System;
using Serilog;
using System.Reflection;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Common;
using Common.Encryption;
using Common.HostAccess;
using Common.LocalSettings;
using Common.Logging;
using Dialog;
using Installer.Common.Services;
using ViewModels;

public partial class MsConfigSectionViewModel : ViewModelBase
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

    [ObservableProperty]
    private bool _isEnabled;

    [ObservableProperty]
    private MsConfigInputViewModel _msConfigInputViewModel;
    
    public MsConfigSectionViewModel(
        MsConfigInputViewModel msConfigInputViewModel,
        DialogService dialogService,
        UtilityService utilityService,
        InstallerConfigsProvider installerConfigsProvider,
        IWatchdogService watchdogService)
    {
        MsConfigInputViewModel = msConfigInputViewModel;
        DialogService = dialogService;
        UtilityService = utilityService;
        InstallerConfigsProvider = installerConfigsProvider;
        WatchdogService = watchdogService;
        // This must come after MsConfigInputViewModel is assigned, because it is called on that
        // instance and is passed the generated ApplyChangesCommand.
        MsConfigInputViewModel.NotifyCanExecute(ApplyChangesCommand);
    }

    private DialogService DialogService { get; }

    private UtilityService UtilityService { get; }

    private InstallerConfigsProvider InstallerConfigsProvider { get; }

    private IWatchdogService WatchdogService { get; }

    [RelayCommand(CanExecute = nameof(CanApplyChanges))]
    public async Task ApplyChangesAsync()
    {
        // The input view model is kept in a local so that validation, the dialog lambda and
        // MarkAsPristine all use the same instance even if the property changes during the awaits.
        var msConfigInputViewModel = MsConfigInputViewModel;
        msConfigInputViewModel.ValidateAllProperties();
        if (msConfigInputViewModel.HasErrors)
        {
            return;
        }

        // When closing fails, a warning lets the user continue anyway, and declining returns
        // before anything is changed.
        if (!ProcessManagement.TryCloseWindowsAdminUtils(3))
        {
            var messageWarning = string.Format(
                App.Translation("Warning_FailedToCloseWindowsAdminUtilities"),
                "Proceed?");
            if (!await DialogService.AskConfirmWarningMessageBoxAsync("Warning", messageWarning))
            {
                return;
            }
        }

        // The protector is resolved before the dialog opens, and it may be null when the service
        // lookup failed.
        var lsConnStrProtector = await GetLsConnStrDataProtectorAsync();
        var confirmTitle = App.Translation("Ms_ChangeConfigTitle");
        var confirmMessage = App.Translation("Ms_ChangeConfigConfirmMessage");
        var isConfirmed = await DialogService.AskConfirmActionAsync(
            confirmTitle,
            confirmMessage,
            async setStatus =>
            {
                await UtilityService.ConfigureManagementServiceAsync(
                    InstallerConfigsProvider.Configs,
                    InstallerConfigsProvider.Encryptor,
                    msConfigInputViewModel.InstanceFqdn,
                    msConfigInputViewModel.CluserFqdn,
                    msConfigInputViewModel.ClusterPort,
                    msConfigInputViewModel.HttpCert,
                    setStatus,
                    customLsConnStrProtector: lsConnStrProtector);
            });

        // The input is marked pristine only after confirmation, so a cancelled dialog leaves the
        // input dirty and the command still available.
        if (isConfirmed)
        {
            msConfigInputViewModel.MarkAsPristine();
        }
    }

    private bool CanApplyChanges()
    {
        return MsConfigInputViewModel.IsDirtyAndValid();
    }
    
    public void Prefill()
    {
        // When the configs did not come from the database, the input is left as it is and no
        // pristine baseline is set.
        if (!InstallerConfigsProvider.IsLoadedFromDb)
        {
            return;
        }
        
        MsConfigInputViewModel.Prefill(InstallerConfigsProvider.Configs);
        MsConfigInputViewModel.MarkAsPristine();
    }

    public async Task<BaseDataProtector?> GetLsConnStrDataProtectorAsync()
    {
        try
        {
            // Only this one service is requested, and if it is missing from the result, execution
            // falls through to return null.
            var servicesDescription = await WatchdogService.GetServiceDescriptionsAsync(["SOTICONNECTLS"]);
            if (servicesDescription.TryGetValue("SOTICONNECTLS", out var lsServiceDescription))
            {
                var contentRootPath = Paths.GetNameFromExecPath(lsServiceDescription.PathName);
                return LsConnectionStringDataProtector.GetDataProtector(
                    Paths.GetPathForAppConfigJson(contentRootPath));
            }
        }
        catch (Exception ex)
        {
            // Every exception is logged and swallowed, so callers get null instead of a thrown
            // error.
            Log.Error(ex, "Cannot extract LS connection string information to create data protector: {ExMessage}", ex.Message);
        }

        return null;
    }
}
