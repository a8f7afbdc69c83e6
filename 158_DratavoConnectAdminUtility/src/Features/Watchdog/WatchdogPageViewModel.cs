/*
 * Backs a page that lists the services named in WatchdogSettings and lets the user toggle each
 * one. On first activation it registers the services and builds a name-keyed dictionary of item
 * view models. On later activations it refreshes the existing rows instead. The event listener
 * starts on activation and stops on deactivation, and each event goes to UpdateWatchdogItem, which
 * edits the matching row in place.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Serilog;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Installer.Common.Services;

namespace Dratavo.Connect.AdminUtility.Features.Watchdog
{
    public partial class WatchdogPageViewModel : PageViewModelBase
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// Null until the first activation registers services, so OnActivateAsync and
        /// UpdateWatchdogItem both use a null check to see whether registration has happened.
        /// </summary>
        [ObservableProperty] private AvaloniaDictionary<string, WatchdogItemViewModel>? _services;
        [ObservableProperty] private bool _isAdministrator;

        private IWatchdogService WatchdogService { get; }

        private WatchdogSettings WatchdogSettings { get; }
        
        public WatchdogPageViewModel(WatchdogSettings watchdogSettings, IWatchdogService watchdogService, ICurrentIdentityService currentIdentityService)
        {
            IsAdministrator = currentIdentityService.IsPrivileged();

            WatchdogSettings = watchdogSettings;
            WatchdogService = watchdogService;
            // Subscribed once here, so events that arrive before Services exists are dropped by
            // UpdateWatchdogItem's null check.
            WatchdogService.ServiceEvent += UpdateWatchdogItem;
        }

        /// <summary>
        /// Leaves WatchdogService and WatchdogSettings unassigned, so only the sample rows below
        /// are usable; activating or toggling needs the other constructor.
        /// </summary>
        public WatchdogPageViewModel()
        {
            // For preview only
            IsAdministrator = true;
            Services = new AvaloniaDictionary<string, WatchdogItemViewModel>
            {
                ["SERVICE1"] = new("SERVICE1", "Service 1", "Running", false)
                {
                    IsVisible = true,
                    State = WatchdogItemState.Running
                },
                ["SERVICE2"] = new("SERVICE2", "Service 2", "Stopped", false)
                {
                    IsVisible = true,
                    State = WatchdogItemState.Stopped
                },
                ["SERVICE3"] = new("SERVICE3", "Service 3", "StartedPending", false)
                {
                    IsVisible = true,
                    State = WatchdogItemState.Changing
                },
                ["SERVICE4"] = new("SERVICE4", "N/A", "N/A", false)
                {
                    IsVisible = true,
                    State = WatchdogItemState.NotApplicable
                }
            };
        }

        private async Task RegisterServicesAsync()
        {
            // The last constructor argument marks a service as optional: false for this list, true
            // for OptionalServices.
            var typicalServices = (await WatchdogService.RegisterServicesAsync(WatchdogSettings.Services))
                .Select(x => new WatchdogItemViewModel(x.ServiceName, x.DisplayName, x.Status, false));
            var optionalServices = (await WatchdogService.RegisterServicesAsync(WatchdogSettings.OptionalServices))
                .Select(x => new WatchdogItemViewModel(x.ServiceName, x.DisplayName, x.Status, true));
            // Concat puts required services first, so DistinctBy keeps the required entry when a
            // name is in both lists; for example, "A" listed twice ends up with optional set to
            // false. Items whose IsVisible is false are dropped before keying by Name.
            Services = new AvaloniaDictionary<string, WatchdogItemViewModel>(typicalServices
                .Concat(optionalServices)
                .Where(x => x.IsVisible)
                .DistinctBy(x => x.Name)
                .ToDictionary(x => x.Name));
            WatchdogService.InitServiceEventListener(Services.Keys);
        }

        public override async Task OnActivateAsync(CancellationToken ct = default)
        {
            await base.OnActivateAsync(ct);
            if (Services is null)
            {
                await RegisterServicesAsync();
            }
            else
            {
                // Keeps the existing rows and only refreshes their status and display name from a
                // new query.
                var result = await WatchdogService.GetServiceDescriptionsAsync(Services.Keys);
                foreach (var serviceDescription in result.Values)
                {
                    UpdateWatchdogItem(serviceDescription);
                }
            }

            // Started only after Services is built or refreshed.
            await WatchdogService.StartServiceEventListenerAsync();
        }

        public override async Task OnDeactivateAsync(CancellationToken ct = default)
        {
            await base.OnDeactivateAsync(ct);
            await WatchdogService.StopServiceEventListenerAsync();
        }

        /// <summary>
        /// Concurrent runs let several rows toggle at once, and each call changes only its own
        /// item's State.
        /// </summary>
        [RelayCommand(AllowConcurrentExecutions = true)]
        private async Task ToggleServiceAsync(WatchdogItemViewModel watchdogItem)
        {
            Log.Debug("Toggling state of service {Service})", watchdogItem);
            var originalState = watchdogItem.State;
            // Shows Changing while the toggle runs; on success the State is not reset here.
            watchdogItem.State = WatchdogItemState.Changing;
            var result = await WatchdogService.ToggleServiceStateAsync(watchdogItem.Name);
            if (!result.Success)
            {
                watchdogItem.State = originalState;
                var msg = $"{watchdogItem.DisplayName}:\n{result.FailMessage}";
                // The dialog runs through the UI dispatcher and is modal to App.MainWindow, so the
                // command waits until the user closes it.
                await Dispatcher.UIThread.InvokeAsync(async () =>
                    await MessageBoxManager.GetMessageBoxStandard("Error", msg, ButtonEnum.Ok, Icon.Error, null, WindowStartupLocation.CenterScreen)
                        .ShowWindowDialogAsync(App.MainWindow));
            }
        }
        
        private void UpdateWatchdogItem(Installer.Common.ServiceDescription sd)
        {
            if (Services is null)
            {
                return;
            }

            // Unknown names are ignored, and only Status and DisplayName change, never State.
            if (Services.TryGetValue(sd.ServiceName, out var wdiModel))
            {
                wdiModel.Status = sd.Status;
                wdiModel.DisplayName = sd.DisplayName;
            }
        }
    }
}
