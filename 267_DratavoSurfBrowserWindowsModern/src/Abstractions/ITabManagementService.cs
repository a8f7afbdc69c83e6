using System.Collections.Generic;
using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.Abstractions
{
    /// <summary>
    /// Open tabs of the current user, kept so they can be restored.
    /// </summary>
    public interface ITabManagementService
    {
        long AddNewTab(TabModel tabModel);

        long DeleteTab(string tabName);

        TabModel GetTab(string tabName);

        List<TabModel> GetAllTabs();

        long ClearAllTabs();

        long AddOrUpdateTab(TabModel tab);

        long RemoveBlankTabs();
    }
}
