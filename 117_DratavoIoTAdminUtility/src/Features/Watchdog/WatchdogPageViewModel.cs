/*
 * Drives the watchdog page by showing configured services as items and letting the user toggle
 * them. On first activation it registers the regular and optional service names from
 * WatchdogSettings with IWatchdogService and keys the items by service name. On later activations
 * it refreshes the existing items instead. Status changes come back through the service's
 * ServiceEvent into UpdateWatchdogItem while the page is active. The event listener is started on
 * activation and stopped on deactivation.
 */
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Dratavo.IoT.AdminUtility.Foundation;
using Dratavo.IoT.AdminUtility.ViewModels;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.Services;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.IoT.AdminUtility.Features.Watchdog;

public partial class WatchdogPageViewModel : PageViewModelBase
{
    private IWatchdogService WatchdogService { get; }
    private WatchdogSettings WatchdogSettings { get; }

    private SemaphoreSlim filteredServicesSemapore = new SemaphoreSlim(1, 1);

    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    public WatchdogPageViewModel(
        WatchdogSettings watchdogSettings,
        IWatchdogService watchdogService,
        ICurrentIdentityService currentIdentityService)
    {
        IsAdministrator = currentIdentityService.IsPrivileged();

        WatchdogSettings = watchdogSettings;
        WatchdogService = watchdogService;
        // Pushed service events update matching items through UpdateWatchdogItem. Events that
        // arrive before Services exists are ignored there.
        WatchdogService.ServiceEvent += UpdateWatchdogItem;
    }

    /// <summary>
    /// Fills four fixed sample items, one per WatchdogItemState. This constructor uses no service,
    /// settings or identity.
    /// </summary>
    public WatchdogPageViewModel()
    {
        this.IsAdministrator = true;
        this.Services = new AvaloniaDictionary<string, WatchdogItemViewModel>
        {
            ["SERVICE1"] = new WatchdogItemViewModel("SERVICE1", "Service 1", "Running", false) { IsVisible = true, State = WatchdogItemState.Running },
            ["SERVICE2"] = new WatchdogItemViewModel("SERVICE2", "Service 2", "Stopped", false) { IsVisible = true, State = WatchdogItemState.Stopped },
            ["SERVICE3"] = new WatchdogItemViewModel("SERVICE3", "Service 3", "StartedPending", false) { IsVisible = true, State = WatchdogItemState.Changing },
            ["SERVICE4"] = new WatchdogItemViewModel("SERVICE4", "N/A", "N/A", false) { IsVisible = true, State = WatchdogItemState.NotApplicable },
        };
    }

    [ObservableProperty]
    private AvaloniaDictionary<string, WatchdogItemViewModel>? _services;

    [ObservableProperty]
    private bool _isAdministrator;

    private async Task RegisterServicesAsync()
    {
        // The last constructor argument marks an item as optional: false for
        // WatchdogSettings.Services and true for OptionalServices.
        var typicalServices = (await WatchdogService.RegisterServicesAsync(WatchdogSettings.Services)).Select(x => new WatchdogItemViewModel(x.ServiceName, x.DisplayName, x.Status, false));
        var optionalServices = (await WatchdogService.RegisterServicesAsync(WatchdogSettings.OptionalServices)).Select(x => new WatchdogItemViewModel(x.ServiceName, x.DisplayName, x.Status, true));

        // Concat puts regular services first, so DistinctBy keeps the regular entry when a name
        // appears in both lists. Without that step, ToDictionary would throw on the duplicate key.
        Services = new AvaloniaDictionary<string, WatchdogItemViewModel>(
            typicalServices.Concat(optionalServices)
                            .Where(x => x.IsVisible)
                            .DistinctBy(x => x.Name)
                            .ToDictionary(x => x.Name, x => x));

        // The listener is given only the names that passed the filter, so events for other
        // services never reach an item.
        WatchdogService.InitServiceEventListener(Services.Keys);
    }

    public override async Task OnActivateAsync(CancellationToken ct = default)
    {
        await base.OnActivateAsync(ct);

        // Services stays null until the first registration. After that it is reused, and only
        // status and display name are refreshed.
        if (Services == null)
        {
            await RegisterServicesAsync();
        }
        else
        {
            var serviceDescriptions = await WatchdogService.GetServiceDescriptionsAsync(Services.Keys);
            foreach (var sd in serviceDescriptions.Values)
            {
                UpdateWatchdogItem(sd);
            }
        }

        // Started after the items exist, so incoming events have something to update.
        await WatchdogService.StartServiceEventListenerAsync();
    }

    public override async Task OnDeactivateAsync(CancellationToken ct = default)
    {
        await base.OnDeactivateAsync(ct);

        await WatchdogService.StopServiceEventListenerAsync();
    }

    /// <summary>
    /// Concurrent executions let several items be toggled at once, each tracking its own state.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task ToggleServiceAsync(WatchdogItemViewModel watchdogItem)
    {
        Log.Debug("Toggling state of service {Service})", watchdogItem);

        var originalState = watchdogItem.State;
        // On success this method leaves the state as Changing.
        watchdogItem.State = WatchdogItemState.Changing;
        ServiceOperationResult toggleResult = await WatchdogService.ToggleServiceStateAsync(watchdogItem.Name);
        if (!toggleResult.Success)
        {
            // On failure the state is restored before the dialog opens, so the item does not stay
            // marked as changing.
            watchdogItem.State = originalState;

            var message = $"{watchdogItem.DisplayName}:\n{toggleResult.FailMessage}";
            // The error dialog is shown on the UI thread because the command may resume elsewhere
            // after the await.
            await Dispatcher.UIThread.InvokeAsync(async () =>
            {
                await MessageBoxManager.GetMessageBoxStandard("Error", message, ButtonEnum.Ok, Icon.Warning, null, WindowStartupLocation.CenterScreen).ShowWindowDialogAsync(App.MainWindow);
            });
        }
    }

    private void UpdateWatchdogItem(ServiceDescription sd)
    {
        if (Services == null)
        {
            return;
        }

        // Names that are not in Services are ignored.
        if (Services.TryGetValue(sd.ServiceName, out var item))
        {
            item.Status = sd.Status;
            item.DisplayName = sd.DisplayName;
        }
    }
}
