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
/// Reads the MQTT simulator's settings file and applies changed values through UtilityService,
/// which exports the chosen certificates and restarts the simulator.
/// </summary>
public partial class MqttSimConfigSectionViewModel(
    MqttSimConfigInputViewModel input,
    DialogService dialogService,
    UtilityService utilityService,
    InstallerConfigsProvider installerConfigsProvider) : ViewModelBase
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    [ObservableProperty] private bool _isEnabled;

    public MqttSimConfigInputViewModel Input { get; } = input;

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
            var values = await Task.Run(() => new JsonConfig(Log.Wrap()).ExtractSettingFromJsonFile<string>(appSettingsPath,
                ["ServerAddress", "Port", "mqttServer.mqttServerAddress", "mqttServer.mqttPort", "mqttServer.mqttLogin"], "AppSettings"));
            Input.ServerAddress = values.GetValueOrDefault("ServerAddress");
            Input.ServerPort = int.TryParse(values.GetValueOrDefault("Port"), out var port) ? port : 0;
            Input.MqttAddress = values.GetValueOrDefault("mqttServer.mqttServerAddress");
            Input.MqttPort = int.TryParse(values.GetValueOrDefault("mqttServer.mqttPort"), out var mqttPort) ? mqttPort : 0;
            Input.MqttUsername = values.GetValueOrDefault("mqttServer.mqttLogin");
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
            async status => await utilityService.ConfigureMqttSimAsync(installerConfigsProvider.Configs,
                Input.ServerAddress, Input.ServerPort, Input.MqttAddress, Input.MqttPort,
                Input.MqttUsername ?? string.Empty, Input.MqttPassword ?? string.Empty,
                Input.Root?.FilePath, Input.Root?.Password, Input.Client?.FilePath, Input.Client?.Password, status));
    }
}
