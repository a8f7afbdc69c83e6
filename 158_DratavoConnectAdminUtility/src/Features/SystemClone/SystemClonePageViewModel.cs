/*
 * Hosts the create, add-to and restore backup tabs and keeps only the selected tab active. A
 * change of SelectedTab goes through OnSelectedTabChanged to ChangeTabCommand, which deactivates
 * the old tab before activating the new one. Page activation is passed on to the selected tab
 * after the base page activates, and deactivation reaches the tab before the base page. Tabs that
 * are not PageViewModelBase instances get no activation calls.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using Dratavo.Connect.AdminUtility.ViewModels;
using Dratavo.Connect.Common.Logging;
using System.Reflection;

namespace Dratavo.Connect.AdminUtility.Features.SystemClone;

public partial class SystemClonePageViewModel : PageViewModelBase
{
    private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    [ObservableProperty]
    private ITabViewModel _selectedTab;


    private CreateNewBackupViewModel createNewBackupViewModel;
    private AddToBackupViewModel addToBackupViewModel;
    private RestoreBackupViewModel restoreBackupViewModel;


    public ITabViewModel[] Tabs { get; }
    public SystemClonePageViewModel(CreateNewBackupViewModel createNewBackupViewModel,
        AddToBackupViewModel addToBackupViewModel,
        RestoreBackupViewModel restoreBackupViewModel)
    {
        this.createNewBackupViewModel = createNewBackupViewModel;
        this.addToBackupViewModel = addToBackupViewModel;
        this.restoreBackupViewModel = restoreBackupViewModel;
        Tabs =
        [
            this.createNewBackupViewModel,
            this.addToBackupViewModel,
            this.restoreBackupViewModel
        ];

        // The first selection has a null old value, so no tab switch runs here; the tab is first
        // activated in OnActivateAsync.
        SelectedTab = Tabs[0];
    }

    partial void OnSelectedTabChanged(ITabViewModel oldValue, ITabViewModel newValue)
    {
        // Skips the constructor's initial assignment, so no tab is activated before the page
        // itself is.
        if (oldValue == null)
        {
            return;
        }

        // Execute on the generated async command does not await, so the setter returns before the
        // switch finishes.
        ChangeTabCommand.Execute((oldValue, newValue));
    }


    public override async Task OnActivateAsync(CancellationToken ct = default)
    {
        await base.OnActivateAsync(ct);
        await ActivateTabAsync(SelectedTab, ct);
    }

    public override async Task OnDeactivateAsync(CancellationToken ct = default)
    {
        await DeactivateTabAsync(SelectedTab, ct);
        await base.OnDeactivateAsync(ct);
    }

    [RelayCommand]
    public async Task ChangeTabAsync((ITabViewModel currentTab, ITabViewModel newTab) tabs, CancellationToken ct)
    {
        // Deactivating first means two tabs are never active at the same time.
        await DeactivateTabAsync(tabs.currentTab, ct);
        await ActivateTabAsync(tabs.newTab, ct);
    }
    
    private async Task ActivateTabAsync(ITabViewModel tab, CancellationToken ct)
    {
        if (tab is PageViewModelBase pageViewModelBase)
        {
            Log.Debug("Activating page {PageName}", pageViewModelBase.GetType().FullName);
            await pageViewModelBase.OnActivateAsync(ct);
        }
    }

    private async Task DeactivateTabAsync(ITabViewModel tab, CancellationToken ct)
    {
        if (tab is PageViewModelBase pageViewModelBase)
        {
            Log.Debug("Deactivating page {PageName}", pageViewModelBase.GetType().FullName);
            await pageViewModelBase.OnDeactivateAsync(ct);
        }
    }
}
