/*
 * View model for a page that changes the database connection used by the SOTICONNECTMS,
 * SOTICONNECTFSS and SOTICONNECTLS services. On activation it asks the watchdog service for
 * descriptions of those services, stores them in Services, and then prefills the connection fields
 * from one of them. The change command first runs the connection test and stops on validation
 * errors or a failed test. It also stops, with an error box, when no services were found.
 * Otherwise it asks for confirmation and hands every loaded service and the entered credentials to
 * the connection string service.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Serilog;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services;

namespace Dratavo.Connect.AdminUtility.Features.DatabaseConfigs;

public partial class DatabaseConfigsPageViewModel : PageViewModelBase
{
    [ObservableProperty]
    private DatabaseConnectionViewModel _databaseConnectionViewModel;

    [ObservableProperty]
    private ObservableCollection<ServiceDescription> _services;

    private readonly List<string> ApplicableServices =
    [
        "SOTICONNECTMS",
        "SOTICONNECTLS",
        "SOTICONNECTFSS"
    ];

    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

    private IWatchdogService WatchdogService { get; }
    private IConnectionStringService ConnectionStringService { get; }
    private DialogService DialogService { get; }


    public DatabaseConfigsPageViewModel(DatabaseConnectionViewModel databaseConnectionViewModel, IConnectionStringService connectionStringService, DialogService dialogService, IWatchdogService watchdogService)
    {
        ConnectionStringService = connectionStringService;
        DialogService = dialogService;
        WatchdogService = watchdogService;
        DatabaseConnectionViewModel = databaseConnectionViewModel;
    }

    /// <summary>
    /// Sets only the watchdog service, an empty connection view model and an empty service list;
    /// the connection string and dialog services stay unassigned here.
    /// </summary>
    public DatabaseConfigsPageViewModel(IWatchdogService watchdogService)
    {
        WatchdogService = watchdogService;
        DatabaseConnectionViewModel = new();
        Services = new();
    }

    public override async Task OnActivateAsync(CancellationToken ct = default)
    {
        await base.OnActivateAsync(ct);
        // Services must be loaded before Prefill, because Prefill searches Services for a source
        // connection string.
        await LoadApplicableServicesAsync();
        Prefill();
    }

    private async Task LoadApplicableServicesAsync()
    {
        var services = await WatchdogService.GetServiceDescriptionsAsync(
            new List<string>
            {
                "SOTICONNECTMS",
                "SOTICONNECTFSS",
                "SOTICONNECTLS"
            });
        // Assigning a new collection, rather than filling the old one, raises the generated
        // property change so bound views refresh.
        Services = new ObservableCollection<ServiceDescription>(services.Values);
    }

    /// <summary>
    /// With concurrent executions disabled, the generated command cannot start a second change
    /// while one is still running.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = false)]
    private async Task ChangeConnectionStringAsync()
    {
        await DatabaseConnectionViewModel.TestConnectionCommand.ExecuteAsync(null);
        // HasErrors covers invalid input fields, and TestSuccess covers a failed connection
        // attempt; either one aborts before anything is changed.
        if (DatabaseConnectionViewModel.HasErrors || DatabaseConnectionViewModel.TestSuccess is false)
        {
            return;
        }

        if (Services.Any() is false)
        {
            var error = App.Translation("Error");
            var content = App.Translation("DatabaseConfigsPage_NoApplicableServices");
            await MessageBoxManager.GetMessageBoxStandard(error, content, ButtonEnum.Ok, Icon.Forbidden).ShowWindowDialogAsync(App.MainWindow);
            return;
        }

        var title = App.Translation("DatabaseConfigsPage_ChangeConnectionString");
        var message = App.Translation("DatabaseConfigsPage_ChangeConnectionStringMsg");
        // The change is passed as a callback that receives a statusUpdate delegate for progress.
        // Null username or password is sent as an empty string.
        await DialogService.AskConfirmActionAsync(title, message, async statusUpdate =>
        {
            await ConnectionStringService.ChangeConnectionStringAsync(Services, DatabaseConnectionViewModel.Server,
                DatabaseConnectionViewModel.SqlUsername ?? string.Empty,
                DatabaseConnectionViewModel.SqlPassword ?? string.Empty,
                DatabaseConnectionViewModel.IsIntegratedSecurity, statusUpdate, true);
        });
    }

    /// <summary>
    /// Prefill the database connection from the current connection string of the MS or FSS service.
    /// </summary>
    private void Prefill()
    {
        // SOTICONNECTLS is never used as a source. If only SOTICONNECTFSS was loaded, its path is
        // used.
        var msServiceDescription = Services.FirstOrDefault(x => x.ServiceName is "SOTICONNECTMS" or "SOTICONNECTFSS");
        if (msServiceDescription is null)
        {
            return;
        }

        // The password is not extracted, so it must be re-entered. If extraction fails, the fields
        // keep their current values.
        if (ConnectionStringService.TryExtractConnectionStringNoPassword(msServiceDescription.PathName, out var server, out var sqlUsername, out var isIntegratedSecurity))
        {
            DatabaseConnectionViewModel.Server = server;
            DatabaseConnectionViewModel.SqlUsername = sqlUsername;
            DatabaseConnectionViewModel.IsIntegratedSecurity = isIntegratedSecurity;
        }
    }
}
