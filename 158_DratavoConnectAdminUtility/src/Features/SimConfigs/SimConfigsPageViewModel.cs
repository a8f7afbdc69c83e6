/*
 * Backs the simulator configuration page by mapping simulator service names to injected section
 * view models. On first activation it fetches the matching service descriptions from the watchdog
 * service. Picking a simulator swaps the displayed section. Activation fills Sims and sets
 * SelectedSim, and the toolkit-generated setter then calls OnSelectedSimChanged, which switches
 * SelectedViewModel and starts that section's prefill on a background task.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.AdminUtility.Features.SimConfigs
{
    public partial class SimConfigsPageViewModel:PageViewModelBase
    {
        [ObservableProperty]
        private ObservableCollection<ServiceDescription> _sims;

        [ObservableProperty]
        private ServiceDescription _selectedSim;

        [ObservableProperty]
        private ViewModelBase _selectedViewModel;

        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private IWatchdogService WatchdogService { get; }
        private DialogService DialogService { get; }

        /// <summary>
        /// Maps each simulator service name to its configuration section view model.
        /// Add new entries here when adding new simulator types.
        /// </summary>
        private Dictionary<string, ViewModelBase> simulatorViewModels = new();
        public SimConfigsPageViewModel(
            IWatchdogService watchdogService,
            DialogService dialogService,
            GenThermalSimConfigSectionViewModel genThermalSimConfigSectionViewModel,
            MqttSimConfigSectionViewModel mqttSimConfigSectionViewModel
        )
        {
            WatchdogService = watchdogService;
            DialogService = dialogService;

            // Keys must equal the ServiceName values returned by the watchdog, because
            // OnSelectedSimChanged looks sections up by that name.
            simulatorViewModels = new()
            {
                ["SOTICONNECTSIMGENTHERMAL"] = genThermalSimConfigSectionViewModel,
                ["SOTICONNECTSIMMQTT"] = mqttSimConfigSectionViewModel
            };

            //Select default/first simulator view.
            SelectedViewModel = simulatorViewModels.Values.First();
        }

        /// <summary>
        /// The list loads only while Sims is null, so returning to the page keeps the existing
        /// collection and selection without querying the watchdog again.
        /// </summary>
        public override async Task OnActivateAsync(CancellationToken ct = default)
        {
            await base.OnActivateAsync(ct);

            //Load list of existing simulators...
            if (Sims == null)
            {
                // The names requested are the map's keys, which ties the list to simulator types
                // that have a section view model.
                var serviceDescriptions = await WatchdogService.GetServiceDescriptionsAsync(simulatorViewModels.Keys);

                Sims = new ObservableCollection<ServiceDescription>(serviceDescriptions.Values);
                // Setting SelectedSim runs OnSelectedSimChanged, so the first simulator's section
                // is shown and prefilled without user action; an empty result leaves it null.
                SelectedSim = Sims?.FirstOrDefault();
            }
        }

        /// <summary>
        /// When a simulator is selected, delegate prefill to the section view model
        /// that owns that simulator type.
        /// </summary>
        partial void OnSelectedSimChanged(ServiceDescription value)
        {
            if (value == null)
            {
                return;
            }

            // A name absent from the map matches neither branch, leaving the previously shown
            // section in place.
            if (simulatorViewModels.TryGetValue(value.ServiceName, out var viewModel)
                && viewModel is GenThermalSimConfigSectionViewModel genThermalViewModel)
            {
                SelectedViewModel = genThermalViewModel;
                // Prefill runs on a thread-pool task that is not awaited, so this handler returns
                // immediately.
                _ = Task.Run(async () =>
                {
                    await genThermalViewModel.PrefillAsync(value);
                });
            }

            if (simulatorViewModels.TryGetValue(value.ServiceName, out var viewModel1)
                && viewModel1 is MqttSimConfigSectionViewModel mqttViewModel)
            {
                SelectedViewModel = mqttViewModel;
                _ = Task.Run(async () =>
                {
                    await mqttViewModel.PrefillAsync(value);
                });
            }
        }
    }
}
