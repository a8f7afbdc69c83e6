/*
 * Lists the protocol adapter services reported by the watchdog service and keeps the configuration
 * section filled for the selected one. The list is fetched on the first activation only, and the
 * first entry is selected. Each activation and each selection change then asks for a prefill.
 * Prefills pass one at a time through a semaphore and are dropped when their service is no longer
 * selected, so a slow load cannot overwrite a newer selection.
 */
using System;
using System.Collections.ObjectModel;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.HostAccess;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services;

namespace Dratavo.Connect.AdminUtility.Features.ProtocolAdapterConfigs;

public partial class ProtocolAdapterConfigsPageViewModel : PageViewModelBase
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private IWatchdogService WatchdogService { get; }
    private DialogService DialogService { get; }

    [ObservableProperty]
    [NotNull]
    private ObservableCollection<ServiceDescription>? _protocolAdapters;

    [ObservableProperty]
    private ServiceDescription? _selectedPa;

    [ObservableProperty]
    [NotNull]
    private PaConfigSectionViewModel? _paConfigSectionViewModel;

    /// <summary>
    /// With a single slot, only one prefill runs at a time and later requests wait behind it.
    /// </summary>
    private readonly SemaphoreSlim _prefillLock = new SemaphoreSlim(1, 1);

    public ProtocolAdapterConfigsPageViewModel(IWatchdogService watchdogService, DialogService dialogService, PaConfigSectionViewModel paConfigSectionViewModel)
    {
        WatchdogService = watchdogService;
        DialogService = dialogService;
        PaConfigSectionViewModel = paConfigSectionViewModel;
    }

    public override async Task OnActivateAsync(CancellationToken ct = new CancellationToken())
    {
        await base.OnActivateAsync(ct);
        // A null collection marks the first activation, and later activations keep the existing
        // list and selection. Assigning SelectedPa here also triggers OnSelectedPaChanged.
        if (ProtocolAdapters == null)
        {
            var svcDescriptions = await WatchdogService.GetConnectPaServicesAsync();
            ProtocolAdapters = new ObservableCollection<ServiceDescription>(svcDescriptions.Values);
            // With no services, FirstOrDefault gives null, and the prefill below then disables the
            // section.
            SelectedPa = ProtocolAdapters?.FirstOrDefault();
        }
        // This runs on every activation, so returning to the page reloads the live configuration.
        await PrefillLatestAsync(SelectedPa);
    }

    private async Task PrefillLatestAsync(ServiceDescription? value)
    {
        await _prefillLock.WaitAsync();
        try
        {
            // The check runs only after the lock is acquired. If A and then B are selected
            // quickly, A's waiting request returns here and only B is loaded.
            if (!ReferenceEquals(value, SelectedPa))
            {
                return;
            }
            await PaConfigSectionViewModel.PrefillAsync(value);
        }
        finally
        {
            // Releasing in finally keeps a failed prefill from blocking all later ones.
            _prefillLock.Release();
        }
    }

    partial void OnSelectedPaChanged(ServiceDescription? value)
    {
        // Fire-and-forget, so changing the selection never blocks the UI.
        // Prefills run one at a time, and a prefill for a selection that is no longer current is skipped. Any
        // exception stays inside the discarded task.
        _ = PrefillLatestAsync(value);
    }
}
