/*
 * Page view model wrapping a performance profile section view model received through its primary
 * constructor; when the page is activated it finishes the base activation and then asks the
 * section to prefill itself.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Serilog;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common.Logging;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.AdminUtility.Features.PerformanceProfileConfigs;

public partial class PerformanceProfilePageViewModel(PerformanceProfileSectionViewModel performanceProfileSectionViewModel)
    : PageViewModelBase
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

    [ObservableProperty]
    public partial PerformanceProfileSectionViewModel PerformanceProfileSectionViewModel { get; set; } = performanceProfileSectionViewModel;

    public override async Task OnActivateAsync(CancellationToken ct = default)
    {
        await base.OnActivateAsync(ct);
        // Prefill starts only after base activation completes and does not receive the
        // cancellation token.
        await PerformanceProfileSectionViewModel.PrefillAsync();
    }
}
