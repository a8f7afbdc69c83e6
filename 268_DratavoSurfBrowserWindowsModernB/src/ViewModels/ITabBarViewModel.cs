/*
 * Describes a tab bar that holds tabs both as a flat list and as a NAryTree, and tracks the
 * current tab by item and by index. It also has layout widths, kiosk and multiple-tab flags, a
 * nested tab manager, and commands to create, select, load and manage tabs.
 */
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public interface ITabBarViewModel : IViewModelBase
    {
        /// <summary>
        /// Initiates an event when tab selection changes.
        /// </summary>
        EventHandler<TabSelectionChangedArgs> OnTabSelectionChanged { get; set; }
        NAryTree<TabItemViewModel> TabTree { get; set; }
        bool IsSelectedTabLastTab { get; set; }
        bool IsKioskModeEnabled { get; set; }
        ObservableCollection<TabItemViewModel> TabList { get; set; }
        double TotalWidthAvailableForTabs {get; set;}
        int CurrentTabIndex {get; set;}
        double WindowWidth {get; set;}
        bool IsMultipleTabsAllowed { get; set; }
        /// <summary>
        /// Gives the selected tab as an object, next to CurrentTabIndex, which gives it as a
        /// position.
        /// </summary>
        TabItemViewModel CurrentTabItem { get; set; }
        ITabManagerViewModel TabManagerViewModel { get; set; }
        #region Commands
        ICommand CreateNewTabCommand { get; }
        ICommand TabSelectionChanged { get; }
        ICommand LoadTabBarCommand { get; }
        ICommand OpenTabManagerCommand { get; }
        #endregion

        void CloseAllTabs();
    }
}
