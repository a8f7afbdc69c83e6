/*
 * Backs the page where the user connects to the Connect database. On activation it prefills the
 * server, SQL username and security mode from the executable path of an installed Connect service.
 * Its connect command runs the test of the embedded connection view model, then copies the result
 * into this page and into MainViewModel.IsDbConnected. Only after a successful test are the
 * installer configs reloaded from the database.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Dratavo.Connect.AdminUtility.UserControls;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services;

namespace Dratavo.Connect.AdminUtility.Features.DatabaseConfigs;

public partial class ConnectToDbPageViewModel : PageViewModelBase
{
    private readonly IBottomPanelState             _bottomPanelState;
    private          IConnectionStringService      ConnectionStringService { get; }
    private          IWatchdogService              WatchdogService         { get; }
    private          InstallerConfigsProvider      InstallerConfigsProvider  { get; }         
    

    /// <summary>
    /// Until the first attempt, the message is filled with "never" where later messages carry a
    /// timestamp.
    /// </summary>
    [ObservableProperty] private string _connectionMessage = App.Translation("Db_NotConnected", "never");

    [ObservableProperty] private DatabaseConnectionViewModel _databaseConnectionViewModel;

    [ObservableProperty] private bool _connectionSuccess;

    public ConnectToDbPageViewModel(
        IBottomPanelState bottomPanelState,
        IConnectionStringService connectionStringService,
        IWatchdogService watchdogService,
        DatabaseConnectionViewModel databaseConnectionViewModel,
        InstallerConfigsProvider installerConfigsProvider
    )
    {
        _bottomPanelState = bottomPanelState;
        ConnectionStringService = connectionStringService;
        WatchdogService         = watchdogService;
        InstallerConfigsProvider = installerConfigsProvider;

        DatabaseConnectionViewModel = databaseConnectionViewModel;
        // The test is started from ConnectToDbAsync, which then reads TestSuccess and TestResult,
        // so the embedded view model has its own test turned off.
        DatabaseConnectionViewModel.AllowTestConnection = false;
    }

    public override async Task OnActivateAsync(CancellationToken ct = default)
    {
        await base.OnActivateAsync();
        await PrefillAsync();
    }

    private async Task PrefillAsync()
    {
        var serviceDescriptions = await WatchdogService.GetServiceDescriptionsAsync(["SOTICONNECTMS", "SOTICONNECTFSS"]);

        // The first service name is preferred and the second is a fallback sharing the same
        // variable; if neither is found, the fields keep their current values.
        if (!(serviceDescriptions.TryGetValue("SOTICONNECTMS", out var msService) ||
              serviceDescriptions.TryGetValue("SOTICONNECTFSS", out msService))) return;

        // No password is extracted, and the fields are only overwritten when extraction succeeds.
        if (ConnectionStringService.TryExtractConnectionStringNoPassword(
                msService.PathName,
                out var fromExe, out var username, out var isIntegratedSecurity
            ))
        {
            DatabaseConnectionViewModel.Server = fromExe;
            DatabaseConnectionViewModel.SqlUsername = username;
            DatabaseConnectionViewModel.IsIntegratedSecurity = isIntegratedSecurity;
        }
    }

    [RelayCommand]
    public async Task ConnectToDbAsync()
    {        
        // Global and page state are reset first, so a stale success isn't shown while the test
        // runs.
        MainViewModel.IsDbConnected = false;
        
        ConnectionSuccess = false;
        ConnectionMessage = App.Translation("Db_NotConnected", DateTime.Now.ToString("G"));

        await DatabaseConnectionViewModel.TestConnectionCommand.ExecuteAsync(null);

        ConnectionSuccess = DatabaseConnectionViewModel.TestSuccess;
        MainViewModel.IsDbConnected = DatabaseConnectionViewModel.TestSuccess;
        // One timestamp is taken and used in whichever message is chosen.
        var d = DateTime.Now.ToString("G");

        ConnectionMessage = ConnectionSuccess
            ? App.Translation("Db_Connected", d)
            : App.Translation("Db_NotConnected", d);

        if (DatabaseConnectionViewModel.TestSuccess)
        {
            var serviceDescriptions = await WatchdogService.GetConnectServicesAsync();
            await InstallerConfigsProvider.ReloadConfigsAsync(DatabaseConnectionViewModel.TestResult, serviceDescriptions.Values);
            // A bottom link appears only when configs came from the database and the cluster host
            // name yields an absolute URI.
            if(InstallerConfigsProvider.IsLoadedFromDb &&   Uri.TryCreate(ConnectUrlHelper.FqdnToConnectUrlString(
                   InstallerConfigsProvider.Configs.ClusterHostName), UriKind.Absolute, out var uri))
                _bottomPanelState.ShowBottomLink(uri);
        }
    }
}
