/*
 * Lets the user edit the settings of one selected protocol adapter service and apply them.
 * PrefillAsync loads the management-server host and port and the logging-service address from the
 * service's appsettings JSON, and the adapter name from the database when available, then marks
 * the input as pristine. ApplyChangesAsync validates that same input, may ask about closing other
 * admin utilities, and runs the configuration through UtilityService inside a confirmation dialog.
 * The input view model and the last prefilled service are shared state, so PrefillAsync with a
 * non-null service must run before an apply.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.Services;

namespace Dratavo.Connect.AdminUtility.Features.ProtocolAdapterConfigs;

public partial class PaConfigSectionViewModel : ViewModelBase
{
    /// <summary>
    /// PrefillAsync sets this false for a null service and true otherwise.
    /// </summary>
    [ObservableProperty]
    private bool _isEnabled;

    [ObservableProperty]
    [NotNull]
    private PaConfigInputViewModel? _paConfigInputViewModel;
    /// <summary>
    /// This is the service last given to PrefillAsync with a non-null value. ApplyChangesAsync
    /// reads its display name and service name, so a prefill must come first.
    /// </summary>
    private ServiceDescription? paService;

    private DialogService DialogService { get; }
    private UtilityService UtilityService { get; }
    private InstallerConfigsProvider InstallerConfigsProvider { get; }
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    public PaConfigSectionViewModel(PaConfigInputViewModel paConfigInputViewModel, DialogService dialogService, UtilityService utilityService, InstallerConfigsProvider installerConfigsProvider)
    {
        DialogService = dialogService;
        UtilityService = utilityService;
        InstallerConfigsProvider = installerConfigsProvider;

        PaConfigInputViewModel = paConfigInputViewModel;
        // Passes the generated apply command to the input view model. This must follow the
        // assignment above, because the command's CanExecute, CanApplyChanges, reads
        // PaConfigInputViewModel.
        PaConfigInputViewModel.NotifyCanExecute(ApplyChangesCommand);
    }
    /// <summary>
    /// With concurrent executions disabled, a second trigger cannot start another apply while one
    /// is still running.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false, CanExecute = nameof(CanApplyChanges))]
    public async Task ApplyChangesAsync()
    {
        var vm = PaConfigInputViewModel;
        // Every property is validated before anything is written. Any error ends the method
        // without showing a dialog.
        vm.ValidateAllProperties();
        if (vm.HasErrors)
        {
            return;
        }

        // If the other admin utility windows cannot be closed, the user sees a warning, and
        // answering no returns without changing anything.
        if (!ProcessManagement.TryCloseWindowsAdminUtils())
        {
            var message = string.Format(App.Translation("Warning_FailedToCloseWindowsAdminUtilities"), "Proceed?");
            if (!await DialogService.AskConfirmWarningMessageBoxAsync("Warning", message))
            {
                return;
            }
        }

        // A null name is passed unless OverwriteName is set, so the adapter name is sent only when
        // the user opts in.
        string? paName = vm.OverwriteName ? vm.PaName : null;
        var title = App.Translation("Pa_ChangeConfigTitle");
        var confirmMessage = App.Translation("Pa_ChangeConfigConfirmMessage", paService.DisplayName);

        // The configuration runs as the dialog's action and receives its statusUpdate callback.
        // The input is marked pristine only when the dialog returns true, which makes the applied
        // values the new baseline.
        if (await DialogService.AskConfirmActionAsync(
                title,
                confirmMessage,
                async statusUpdate =>
                {
                    await UtilityService.ConfigureProtocolAdapterAsync(
                        InstallerConfigsProvider.Configs,
                        Enum.Parse<ServiceNamesEnum>(paService.ServiceName),
                        paName,
                        vm.MsHost,
                        vm.MsPort,
                        vm.LsHost,
                        vm.LsPort,
                        statusUpdate,
                        true);
                }
            )
           )
        {
            vm.MarkAsPristine();
        }
    }

    public bool CanApplyChanges()
    {
        return PaConfigInputViewModel.IsDirtyAndValid();
    }
    /// <summary>
    /// Pre-loads the section with live configuration from the specified service description.
    /// </summary>
    /// <param name="service">The service from which to load configuration data. Can be <see langword="null"/> to reset
    /// the section.</param>
    /// <returns>A task that represents the asynchronous load operation.</returns>
    public async Task PrefillAsync(ServiceDescription? service)
    {
        // A null service only disables the section and leaves the previous inputs and paService
        // untouched.
        if (service == null)
        {
            IsEnabled = false;
            return;
        }
        IsEnabled = true;
        var vm = PaConfigInputViewModel;
        // The name and overwrite flag are cleared first, so a name from the previous adapter never
        // carries over when the database lookup is skipped or fails.
        vm.PaName = string.Empty;
        vm.OverwriteName = false;
        paService = service;
        var appsettingsPath = Paths.GetPathForAppConfigJson(Paths.GetNameFromExecPath(service.PathName));
        await PrefillMsInfoAsync(appsettingsPath);
        PrefillLsInfo(appsettingsPath);
        // The loaded values become the baseline, so only later user edits count as changes.
        vm.MarkAsPristine();
    }
    private async Task PrefillMsInfoAsync(string appsettingsPath)
    {
        var vm = PaConfigInputViewModel;
        var jsonConfig = new JsonConfig(Log.Wrap());
        try
        {
            // Both keys are read from the AppSettings section in one call. A missing file or key
            // throws and is logged, and the host and port keep their earlier values.
            var values = jsonConfig.ExtractSettingJsonNode(
                appsettingsPath,
                ["pa_connectTo_ms_ip", "pa_connectTo_ms_port"],
                "AppSettings");
            vm.MsHost = values["pa_connectTo_ms_ip"].GetValue<string>();
            // The port is read as a string. A value that is not an integer, such as "abc", falls
            // back to 4649.
            vm.MsPort = int.TryParse(values["pa_connectTo_ms_port"].GetValue<string>(), out var p) ? p : 4649;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Could not pre-populate MS address in PA inputs");
        }
        // The name lookup runs only when the installer configs came from the database, because it
        // needs the management server's connection string from them.
        if (InstallerConfigsProvider.IsLoadedFromDb)
        {
            try
            {
                string connectionString = InstallerConfigsProvider.Configs.GetConnectionStringFromConfig("DratavoConnectManagementServer").Item1;
                var componentId = jsonConfig.ExtractSettingFromJsonFile(appsettingsPath, "componentId", "AppSettings");
                // The componentId in the same appsettings file is the key for the name lookup. If
                // the lookup fails, the empty name set by PrefillAsync stays.
                vm.PaName = await SQLHelper.GetPaNameByComponentIdAsync(connectionString, componentId);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not pre-populate PA Name");
            }
        }
    }
    private void PrefillLsInfo(string appsettingsPath)
    {
        try
        {
            var vm = PaConfigInputViewModel;
            // The base address is parsed as a URI. An address with host h and port 5000 gives
            // LsHost h and LsPort 5000, and an address without a port gets the scheme default,
            // such as 80 for http.
            var lsUri = new Uri(CustomAppConfigurator.GetLoggingServiceBaseAddress(appsettingsPath));
            vm.LsHost = lsUri.Host;
            vm.LsPort = lsUri.Port;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Could not pre-populate LS address in PA inputs");
        }
    }
}
