/*
 * Lets the user change the database connection string used by a set of services. Activation loads
 * the service descriptions through the watchdog service and then prefills the connection form from
 * one of them. The change command tests the connection first and stops on validation errors or a
 * failed test. It shows an info box if no services were loaded. Otherwise it asks for confirmation
 * and passes every loaded service, plus the form's server and credentials, to the connection
 * string service.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Serilog;
using Dratavo.IoT.AdminUtility.Dialog;
using Dratavo.IoT.AdminUtility.Features.WatchdogConfigs;
using Dratavo.IoT.AdminUtility.ViewModels;
using Dratavo.IoT.AdminUtility.Views.Features.DatabaseConfigs;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.AdminUtility.Features.DatabaseConfigs
{
    /// <summary>
    /// Backing View Model for <see cref="DatabaseConfigsPageView"/>.
    /// </summary>
    public partial class DatabaseConfigsPageViewModel : PageViewModelBase
    {
        /// <summary>
        /// The logger is keyed on this class's declaring type, which is found through reflection.
        /// </summary>
        private static readonly ILogger Log = new LazyLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType!);

        [ObservableProperty]
        private DatabaseConnectionViewModel _databaseConnectionViewModel;

        [ObservableProperty]
        private ObservableCollection<ServiceDescription> _services;

        private IWatchdogService WatchdogService { get; }

        private IConnectionStringService ConnectionStringService { get; }

        private DialogService DialogService { get; }

        /// <summary>
        /// Holds the same three service names that LoadApplicableServicesAsync requests from the
        /// watchdog service.
        /// </summary>
        private readonly List<string> ApplicableServices = new()
        {
            ConstantStrings.ConnectMsServiceName,
            ConstantStrings.ConnectLsServiceName,
            ConstantStrings.ConnectFssServiceName
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseConfigsPageViewModel"/> using the full live design-time constructor.
        /// </summary>
        /// <param name="databaseConnectionViewModel">The database connectivity view model.</param>
        /// <param name="connectionStringService">The database connection string service.</param>
        /// <param name="dialogService">The dialog service.</param>
        /// <param name="watchdogService">The watchdog service.</param>
        public DatabaseConfigsPageViewModel(DatabaseConnectionViewModel databaseConnectionViewModel, IConnectionStringService connectionStringService, DialogService dialogService, IWatchdogService watchdogService)
        {
            ConnectionStringService = connectionStringService;
            DialogService = dialogService;
            WatchdogService = watchdogService;

            DatabaseConnectionViewModel = databaseConnectionViewModel;
        }

#pragma warning disable CS8618 // Non-nullable field 'ConnectionStringService' must contain a non-null value when exiting constructor.
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseConfigsPageViewModel"/> using a lazy simplified constructor.
        /// </summary>
        public DatabaseConfigsPageViewModel(IWatchdogService watchdogService)
        {
            WatchdogService = watchdogService;

            DatabaseConnectionViewModel = new();

            Services = new();
        }
#pragma warning restore CS8618 // Non-nullable field 'ConnectionStringService' must contain a non-null value when exiting constructor.

        /// <inheritdoc />
        public override async Task OnActivateAsync(CancellationToken ct = default)
        {
            await base.OnActivateAsync(ct);
            // The services must be loaded first, because Prefill searches Services for the service
            // to read the connection string from.
            await LoadApplicableServicesAsync();
            Prefill();
        }

        private async Task LoadApplicableServicesAsync()
        {
            var serviceDescriptions = await WatchdogService.GetServiceDescriptionsAsync(
                [
                    ConstantStrings.ConnectMsServiceName,
                    ConstantStrings.ConnectFssServiceName,
                    ConstantStrings.ConnectLsServiceName
                ]);

            // Keeps only the dictionary's values. The collection holds whatever descriptions the
            // watchdog returned, so it can be empty, and that empty case is what the change
            // command checks for.
            Services = new ObservableCollection<ServiceDescription>(serviceDescriptions.Values);
        }

        /// <summary>
        /// Concurrent executions are disabled so the command cannot start a second test or
        /// confirmation while one is still awaiting.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = false)]
        private async Task ChangeConnectionStringAsync()
        {
            // Runs the form's own test command, then judges the outcome from HasErrors and
            // TestSuccess instead of from a return value.
            await DatabaseConnectionViewModel.TestConnectionCommand.ExecuteAsync(null);
            if (DatabaseConnectionViewModel.HasErrors
                || !DatabaseConnectionViewModel.TestSuccess)
            {
                return;
            }

            if (!Services.Any())
            {
                var title = App.Translation(nameof(ResourceStrings.Error));
                var content = App.Translation(nameof(ResourceStrings.DatabaseConfigsPage_NoApplicableServices));
                // The box is shown modally over the main window, and the command ends without
                // asking for confirmation.
                await MessageBoxManager.GetMessageBoxStandard(title, content, ButtonEnum.Ok, Icon.Info, null, Avalonia.Controls.WindowStartupLocation.CenterScreen).ShowWindowDialogAsync(App.MainWindow!);
                return;
            }

            var header = App.Translation(nameof(ResourceStrings.DatabaseConfigsPage_ChangeConnectionString));
            var msg = App.Translation(nameof(ResourceStrings.DatabaseConfigsPage_ChangeConnectionStringMsg));
            // The change runs inside a lambda handed to the dialog service, which supplies the
            // statusUpdate callback used to report progress. A null username or password is sent
            // as an empty string.
            await DialogService.AskConfirmActionAsync(header, msg, async statusUpdate =>
            {
                await ConnectionStringService.ChangeConnectionStringAsync(Services,
                DatabaseConnectionViewModel.Server, DatabaseConnectionViewModel.SqlUsername ?? string.Empty, DatabaseConnectionViewModel.SqlPassword ?? string.Empty,
                DatabaseConnectionViewModel.IsIntegratedSecurity, statusUpdate);
            });
        }

        private void Prefill()
        {
            // Only the MS or FSS service qualifies, and the first match in Services order is used.
            // The LS service is never used for prefill.
            var msService = Services.FirstOrDefault(x => x.ServiceName is ConstantStrings.ConnectMsServiceName or ConstantStrings.ConnectFssServiceName);
            if (msService is null)
            {
                return;
            }

            // The password is never extracted, so the user must enter it again. If extraction
            // fails, the form keeps its current values.
            if (ConnectionStringService.TryExtractConnectionStringNoPassword(msService.PathName, out var server, out var sqlUsername, out var isIntegratedSecurity))
            {
                DatabaseConnectionViewModel.Server = server;
                DatabaseConnectionViewModel.SqlUsername = sqlUsername;
                DatabaseConnectionViewModel.IsIntegratedSecurity = isIntegratedSecurity;
            }
        }
    }
}
