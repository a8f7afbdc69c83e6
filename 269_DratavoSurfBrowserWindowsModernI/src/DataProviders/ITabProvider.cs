/*
 * Declares tab storage keyed by tab name: add, update, delete, get, list, clear all, check
 * existence and remove blank tabs.
 */
using System.Collections.Generic;

using Microsoft.Extensions.DependencyInjection;

using Dratavo.SurfBrowser.WindowsModern.Model;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.DataProviders
{
    internal interface ITabProvider
    {
        long AddTab(TabModel tabModel);

        long UpdateTab(TabModel tabModel);

        long DeleteTab(string tabName);

        TabModel GetTab(string tabName);

        List<TabModel> GetAllTabs();

        long ClearAllTabs();

        bool TabExists(string tabName);

        long DeleteBlankTabs();
    }
}
