/*
 * Lets the user test a database connection and, when it works, reloads the installer configs with
 * it. On activation it fills server, user name and integrated-security settings from the path of
 * one of two watched services. The connect command clears the connected flags and runs the shared
 * DatabaseConnectionViewModel's test command. It then copies the outcome to this page and to
 * MainViewModel.IsDbConnected and shows a time-stamped message. After a successful test it fetches
 * the connect services and reloads the configs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Dratavo.IoT.AdminUtility.ViewModels;
using Dratavo.IoT.Installer.Common.Services;

namespace Dratavo.IoT.AdminUtility.Features.DatabaseConfigs;

public partial class ConnectToDbPageViewModel : PageViewModelBase
{
    private IConnectionStringService ConnectionStringService { get; }
    private IWatchdogService WatchdogService { get; }
    private InstallerConfigsProvider InstallerConfigsProvider { get; }

    [ObservableProperty]
    private DatabaseConnectionViewModel _databaseConnectionViewModel;

    [ObservableProperty]
    private string _connectionMessage = App.Translation("Db_NotConnected", "never");

    [ObservableProperty]
    private bool _connectionSuccess;

    public ConnectToDbPageViewModel(
        IConnectionStringService connectionStringService,
        IWatchdogService watchdogService,
        DatabaseConnectionViewModel databaseConnectionViewModel,
        InstallerConfigsProvider installerConfigsProvider)
    {
        ConnectionStringService = connectionStringService;
        WatchdogService = watchdogService;
        InstallerConfigsProvider = installerConfigsProvider;
        DatabaseConnectionViewModel = databaseConnectionViewModel;
        // The shared view model's own test is switched off here; the page runs that test itself
        // through ConnectToDbAsync.
        DatabaseConnectionViewModel.AllowTestConnection = false;
    }

    public override async Task OnActivateAsync(CancellationToken ct = default)
    {
        await base.OnActivateAsync();
        // Runs on every activation, so values typed earlier are overwritten whenever a service
        // path can be parsed.
        await PrefillAsync();
    }

    private async Task PrefillAsync()
    {
        var serviceDescriptions = await WatchdogService.GetServiceDescriptionsAsync(["SOTICONNECTMS", "SOTICONNECTFSS"]);

        // The first service is preferred and the second is only looked up when the first is
        // absent; with neither present, the fields keep their current values.
        if (!serviceDescriptions.TryGetValue("SOTICONNECTMS", out var desc) &&
            !serviceDescriptions.TryGetValue("SOTICONNECTFSS", out desc))
        {
            return;
        }

        // Only server, user name and the integrated-security flag are taken from the path, never a
        // password; if parsing fails nothing is changed.
        if (ConnectionStringService.TryExtractConnectionStringNoPassword(
                desc.PathName,
                out var server,
                out var username,
                out var isIntegratedSecurity))
        {
            DatabaseConnectionViewModel.Server = server;
            DatabaseConnectionViewModel.SqlUsername = username;
            DatabaseConnectionViewModel.IsIntegratedSecurity = isIntegratedSecurity;
        }
    }

    [RelayCommand]
    public async Task ConnectToDbAsync()
    {
        // Cleared before the test so a stale connected state is not shown while it runs.
        MainViewModel.IsDbConnected = false;
        ConnectionSuccess = false;
        //When test failed, the old value is kept and never shows that last connected true or false.
        //Therefore, show the current time.
        ConnectionMessage = App.Translation("Db_NotConnected", DateTime.Now.ToString("G"));

        await DatabaseConnectionViewModel.TestConnectionCommand.ExecuteAsync(null);
        // Read only after the awaited test command finishes, so TestSuccess holds this run's
        // result.
        ConnectionSuccess = DatabaseConnectionViewModel.TestSuccess;
        MainViewModel.IsDbConnected = DatabaseConnectionViewModel.TestSuccess;
        var now = DateTime.Now.ToString("G");
        ConnectionMessage = ConnectionSuccess
            ? App.Translation("Db_Connected", now)
            : App.Translation("Db_NotConnected", now);

        //Reload the installer configs with the tested connection and the connect services
        if (DatabaseConnectionViewModel.TestSuccess)
        {
            // Reached only after a successful test, so TestResult is the connection that just
            // passed.
            var serviceDescriptions = await WatchdogService.GetConnectServicesAsync();
            await InstallerConfigsProvider.ReloadConfigsAsync(
                DatabaseConnectionViewModel.TestResult,
                serviceDescriptions.Values);
        }
    }
}
