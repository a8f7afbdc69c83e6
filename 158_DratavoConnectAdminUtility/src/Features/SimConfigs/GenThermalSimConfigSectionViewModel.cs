using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services;

namespace Dratavo.Connect.AdminUtility.Features.SimConfigs;

/// <summary>
/// Reads the generic thermal simulator's settings file and applies changed values through
/// UtilityService, which restarts the simulator.
/// </summary>
public partial class GenThermalSimConfigSectionViewModel(
    GenThermalSimConfigInputViewModel input,
    DialogService dialogService,
    UtilityService utilityService,
    InstallerConfigsProvider installerConfigsProvider) : ViewModelBase
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    [ObservableProperty] private bool _isEnabled;

    public GenThermalSimConfigInputViewModel Input { get; } = input;

    public async Task PrefillAsync(ServiceDescription service)
    {
        IsEnabled = service is not null;
        if (service is null)
        {
            return;
        }

        try
        {
            var appSettingsPath = Paths.GetPathForAppConfigJson(Paths.GetNameFromExecPath(service.PathName));
            var values = await Task.Run(() => new JsonConfig(Log.Wrap()).ExtractSettingFromJsonFile<string>(
                appSettingsPath, ["ServerAddress", "Port", "UserName"], "AppSettings"));
            Input.ServerAddress = values.GetValueOrDefault("ServerAddress");
            Input.Port = int.TryParse(values.GetValueOrDefault("Port"), out var port) ? port : 0;
            Input.Username = values.GetValueOrDefault("UserName");
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Could not pre-populate the simulator inputs");
        }
    }

    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task ApplyChangesAsync()
    {
        Input.ValidateAllProperties(true);
        if (Input.HasErrors)
        {
            return;
        }

        await dialogService.AskConfirmActionAsync(App.Translation("Sim_ChangeConfigTitle"), App.Translation("Common_ConfirmMessage"),
            async status => await utilityService.ConfigureGenThermalSimAsync(installerConfigsProvider.Configs,
                Input.ServerAddress, Input.Port, Input.Username ?? string.Empty, Input.Password ?? string.Empty, status));
    }
}
