using System.Reflection;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentAvalonia.UI.Controls;
using Serilog;
using Dratavo.Connect.AdminUtility.Features.DatabaseConfigs;
using Dratavo.Connect.AdminUtility.Features.PerformanceProfileConfigs;
using Dratavo.Connect.AdminUtility.Features.ProtocolAdapterConfigs;
using Dratavo.Connect.AdminUtility.Features.SimConfigs;
using Dratavo.Connect.AdminUtility.Features.SystemClone;
using Dratavo.Connect.AdminUtility.Features.SystemConfigs;
using Dratavo.Connect.AdminUtility.Features.Watchdog;
using Dratavo.Connect.AdminUtility.Interim;
using Dratavo.Connect.AdminUtility.Navigation;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.AdminUtility.ViewModels;

/// <summary>
/// The main window: the sidebar's pages, the page shown, the database connection state and the
/// bottom panel's link.
/// </summary>
public partial class MainWindowViewModel : ViewModelBase, IBottomPanelState
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly Func<Type, PageViewModelBase> _pageFactory;
    private readonly InterimPageViewModel _interimPage;

    public NavItemModel[] NavItems { get; } =
    [
        new("Connect to database", typeof(ConnectToDbPageViewModel), FASymbol.Link),
        new("Watchdog", typeof(WatchdogPageViewModel), FASymbol.Play),
        new("Database configs", typeof(DatabaseConfigsPageViewModel), FASymbol.Library),
        new("System configs", typeof(SystemConfigsPageViewModel), FASymbol.Settings),
        new("Protocol adapter configs", typeof(ProtocolAdapterConfigsPageViewModel), FASymbol.Globe),
        new("Simulator configs", typeof(SimConfigsPageViewModel), FASymbol.Code),
        new("Performance profile", typeof(PerformanceProfilePageViewModel), FASymbol.Clock),
        new("System clone", typeof(SystemClonePageViewModel), FASymbol.Copy),
    ];

    [ObservableProperty] private NavItemModel? _selectedNavItem;
    [ObservableProperty] private PageViewModelBase _currentPage;
    [ObservableProperty] private bool _isDbConnected;
    [ObservableProperty] private Uri? _bottomLink;

    public string Version => $"{Program.BuildInfo.VersionNumber} ({Program.BuildInfo.BuildNumber})";

    public MainWindowViewModel(Func<Type, PageViewModelBase> pageFactory, InterimPageViewModel interimPage)
    {
        _pageFactory = pageFactory;
        _interimPage = interimPage;
        // The waiting page shows until the first page has been activated.
        _currentPage = interimPage;
        // Posted, not run here: the pages take this view model (IBottomPanelState) from the
        // container, which is still building it.
        Dispatcher.UIThread.Post(() => SelectedNavItem = NavItems[0]);
    }

    partial void OnSelectedNavItemChanged(NavItemModel? value)
    {
        // An item without a page type navigates nowhere.
        if (value?.PageViewModel is not null)
        {
            NavigateCommand.Execute(value.PageViewModel);
        }
    }

    /// <summary>
    /// Deactivates the page shown, then activates the new one; the waiting page shows meanwhile.
    /// </summary>
    [RelayCommand]
    public async Task NavigateAsync(Type pageType)
    {
        var oldPage = CurrentPage;
        var page = _pageFactory(pageType);
        // Set before activation so the page can reach this view model, e.g. ShowBottomLink, during
        // OnActivateAsync.
        page.MainViewModel = this;
        // The waiting page stays shown while the old page deactivates and the new one activates.
        CurrentPage = _interimPage;
        try
        {
            // The old page always finishes deactivating before the new one starts activating.
            await oldPage.OnDeactivateAsync();
            await page.OnActivateAsync();
        }
        catch (Exception e)
        {
            // A failure is only logged. If deactivation throws, activation is skipped, and the new
            // page is shown either way.
            Log.Error(e, "Failed to activate page {Page}", pageType.Name);
        }

        CurrentPage = page;
    }

    [RelayCommand]
    private void OpenBottomLink()
    {
        if (BottomLink is not null)
        {
            // Not awaited; nothing opens while there is no main window.
            App.MainWindow?.Launcher.LaunchUriAsync(BottomLink);
        }
    }

    public void ShowBottomLink(Uri uri) => BottomLink = uri;
}
