/*
 * Keeps the browser's tabs in an n-ary tree whose root node holds a tab created in the
 * constructor, and flattens that tree depth-first into TabList with the first entry removed, so
 * that TabList is what the tab strip shows. New tabs come from the new-tab command or aggregator
 * events and are added under the root, while child-tab requests add them under the selected tab.
 * Tabs are closed through each tab's CloseRequested event, and every creation or deletion is also
 * written to the tab management service. Selection runs through the CurrentTabIndex setter, which
 * updates CurrentTabItem (firing analytics visit end/start events), publishes the selected tab's
 * WebView and recomputes every tab's width and visibility flags from the window width. Because
 * indices refer to the rebuilt list, every tree change calls BuildTabList before it selects an
 * index.
 */
using log4net;
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Analytics.Services.Interfaces;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service.Interfaces;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using Dratavo.SurfBrowser.WindowsModern.Model;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// TabBarViewModel contains the methods and properties that attach to the tabs in the NAry tree
    /// </summary>
    public class TabBarViewModel : ViewModelBase, ITabBarViewModel
    {
        /// <summary>
        /// Constructor-injected services. Each is null-checked in the constructor and never
        /// reassigned, so the rest of the class uses them without null checks.
        /// </summary>
        private readonly Dratavo.SurfBrowser.WindowsModern.Abstractions.IPersonalBookmarkService _personalBookmarkService;
        private readonly Dratavo.SurfBrowser.WindowsModern.Abstractions.ICorporateBookmarkService _corporateBookmarkService;
        private readonly Dratavo.SurfBrowser.WindowsModern.Abstractions.ISurfPayloadService _surfPayloadService;
        private readonly Dratavo.SurfBrowser.WindowsModern.Logging.ITraceLogger _traceLogger;
        private readonly ITabItemViewModelFactory _tabItemViewModelFactory;
        private readonly INetworkMonitorService _networkMonitorService;
        private readonly IAlertViewModel _alertViewModel;
        private readonly IUrlFilteringService _urlFilteringService;
        private readonly ITabManagementService _tabManagementService;
        private readonly IAnalyticsManager _analyticsManager;
        private readonly IInactivityService _inactivityService;

        #region Constants
        /// <summary>
        /// Width values used by the layout code. ExpandedTabWidth is the floor for the selected
        /// tab's width and the space held back for it when counting visible tabs. StandardTabWidth
        /// caps every tab's computed width. MinimumTabWidth is the smallest width any visible tab
        /// gets and the per-tab divisor for the visible-tab count.
        /// </summary>
        private const double ExpandedTabWidth = 40;
        private const double StandardTabWidth = 240;
        private const double MinimumTabWidth = 30;
        #endregion

        #region Data Members
        /// <summary>
        /// Owns the tab hierarchy. The root is the tab built in the constructor. It never appears
        /// in TabList because BuildTabList drops the first traversal entry.
        /// </summary>
        private NAryTree<TabItemViewModel> _tabTree;
        /// <summary>
        /// BuildTabList replaces this collection whenever the tree changes, and
        /// TabManagerViewModel.TabList receives the same instance. Only Dispose and CloseAllTabs
        /// clear it in place.
        /// </summary>
        private ObservableCollection<TabItemViewModel> _tabList;
        /// <summary>
        /// Set by UpdateWidthAvailable to WindowWidth minus 260. It feeds both the visible-tab
        /// count and the per-tab widths.
        /// </summary>
        private double _totalWidthAvailableForTabs;
        /// <summary>
        /// Width for non-selected tabs, recomputed by CalculateAndModifyWidthOfAllTabs and rounded
        /// to two decimals.
        /// </summary>
        private double _standardTabWidth;
        /// <summary>
        /// Position of the selected tab in TabList. After layout it matches that tab's
        /// TabProperties.TabIndex.
        /// </summary>
        private int _currentTabIndex;
        private double _windowWidth;
        private bool _isSelectedTabLastTab;
        private bool _isMultipleTabsAllowed;
        private bool _isKioskModeEnabled;
        private TabItemViewModel _currentTabItem;
        /// <summary>
        /// Count from CalculateMinFittingTabs. Tabs at this index or beyond are marked invisible
        /// and given zero width.
        /// </summary>
        private int _maxVisibleTabs;
        /// <summary>
        /// Width for the selected tab. It is never below ExpandedTabWidth (40).
        /// </summary>
        private double _expandedTabWidth;
        private ITabManagerViewModel _tabManagerViewModel;
        /// <summary>
        /// True between a window deactivation and the next activation. While it is set, the
        /// CurrentTabItem setter skips analytics visit events, so one visit is not closed twice.
        /// </summary>
        private bool _isInactiveSessionDuration;
        #endregion

        /// <summary>
        /// The constructor initializes the ObservableCollection and registers the TabBarViewModel with the events available to it
        /// </summary>
        /// <param name="personalBookmarkService"></param>
        /// <param name="corporateBookmarkService"></param>
        /// <param name="surfPayloadService"></param>
        /// <param name="traceLogger"></param>
        /// <param name="tabItemViewModelFactory"></param>
        /// <param name="alertViewModel"></param>
        /// <param name="networkMonitorService"></param>
        /// <param name="urlFilteringService"></param>
        /// <param name="tabManagementService"></param>
        /// <param name="tabManagerViewModel"></param>
        /// <param name="analyticsManager"></param>
        /// <param name="inactivityService"></param>
        public TabBarViewModel(
            Dratavo.SurfBrowser.WindowsModern.Abstractions.IPersonalBookmarkService personalBookmarkService,
            Dratavo.SurfBrowser.WindowsModern.Abstractions.ICorporateBookmarkService corporateBookmarkService,
            Dratavo.SurfBrowser.WindowsModern.Abstractions.ISurfPayloadService surfPayloadService,
            Dratavo.SurfBrowser.WindowsModern.Logging.ITraceLogger traceLogger,
            ITabItemViewModelFactory tabItemViewModelFactory,
            INetworkMonitorService networkMonitorService,
            IAlertViewModel alertViewModel,
            IUrlFilteringService urlFilteringService,
            ITabManagementService tabManagementService,
            ITabManagerViewModel tabManagerViewModel,
            IAnalyticsManager analyticsManager,
            IInactivityService inactivityService)
        {
            _traceLogger = traceLogger ?? throw new ArgumentNullException(nameof(traceLogger));
            _personalBookmarkService = personalBookmarkService ?? throw new ArgumentNullException(nameof(personalBookmarkService));
            _surfPayloadService = surfPayloadService ?? throw new ArgumentNullException(nameof(surfPayloadService));
            _tabItemViewModelFactory = tabItemViewModelFactory ?? throw new ArgumentNullException(nameof(tabItemViewModelFactory));
            _tabManagementService = tabManagementService ?? throw new ArgumentNullException(nameof(tabManagementService));
            _urlFilteringService = urlFilteringService ?? throw new ArgumentNullException(nameof(urlFilteringService));
            _networkMonitorService = networkMonitorService ?? throw new ArgumentNullException(nameof(networkMonitorService));
            _alertViewModel = alertViewModel ?? throw new ArgumentNullException(nameof(alertViewModel));
            // Subscriptions to the shared EventAggregator. Window width changes drive layout, and
            // the two tab requests let other components open tabs here.
            EventAggregator.Instance.WindowWidthChanged += OnWindowWidthChanged;
            EventAggregator.Instance.CreateNewTabCommandInvoked += OnCreateNewTabRequested;
            EventAggregator.Instance.ChildTabRequested += OnNewChildTabRequested;

            // Becomes the tree's root node. It gets no TabProperties or event handlers here and is
            // excluded from TabList by BuildTabList.
            TabItemViewModel tabOne = _tabItemViewModelFactory.Create();

            this.RootNode = new NAryTreeNode<TabItemViewModel>(tabOne);
            this._tabTree = new NAryTree<TabItemViewModel>(RootNode);
            this._corporateBookmarkService = corporateBookmarkService ?? throw new ArgumentNullException(nameof(corporateBookmarkService));
            this._tabManagerViewModel = tabManagerViewModel ?? throw new ArgumentNullException(nameof(tabManagerViewModel));
            this._tabList = new ObservableCollection<TabItemViewModel>();
            this._analyticsManager = analyticsManager ?? throw new ArgumentNullException(nameof(analyticsManager));
            this._inactivityService = inactivityService ?? throw new ArgumentNullException(nameof(inactivityService));
            // Activation events bracket analytics tracking for the current tab; see
            // OnWindowActivated and OnWindowDeactivated.
            _inactivityService.WindowActivated += OnWindowActivated;
            _inactivityService.WindowDeactivated += OnWindowDeactivated;
        }

        /// <summary>
        /// Raised when the selected tab changes
        /// </summary>
        public EventHandler<TabSelectionChangedArgs> OnTabSelectionChanged { get; set; }

        /// <summary>
        /// TabTree contains all the tabs in the NAry tree structure.
        /// </summary>
        public NAryTree<TabItemViewModel> TabTree
        {
            get { return _tabTree; }
            set
            {
                _tabTree = value;
                this.OnPropertyChanged("TabTree");
            }
        }

        /// <summary>
        /// IsSelectedTabLastTab determines whether the Tab selected is last in the list.
        /// </summary>
        public bool IsSelectedTabLastTab 
        {
            get { return _isSelectedTabLastTab; }
            set
            {
                _isSelectedTabLastTab = value;
                this.OnPropertyChanged("IsSelectedTabLastTab");
            }
        }

        /// <summary>
        /// IsKioskModeEnabled determines whether kiosk mode is enabled
        /// </summary>
        public bool IsKioskModeEnabled 
        {
            get { return _isKioskModeEnabled; }
            set
            {
                _isKioskModeEnabled = value;
                this.OnPropertyChanged("IsKioskModeEnabled");
            }
        }

        /// <summary>
        /// TabList contains all of the tabs in the NAry Tree to be displayed.
        /// </summary>
        public ObservableCollection<TabItemViewModel> TabList
        {
            get { return _tabList; }
            set
            {
                _tabList = value;
                this.OnPropertyChanged("TabList");
            }
        }

        /// <summary>
        /// This represents the full width available for all Tabs combined
        /// </summary>
        public double TotalWidthAvailableForTabs
        {
            get { return _totalWidthAvailableForTabs; }
            set
            {
                _totalWidthAvailableForTabs = value;
                this.OnPropertyChanged("TotalWidthAvailableForTabs");
            }
        }

        /// <summary>
        /// It contains the index of the tab (result of breadth first traversal of n-ary tree) that will be currently visible
        /// </summary>
        public int CurrentTabIndex
        {
            get { return _currentTabIndex; }
            set
            {
                // A negative index is stored as 0 and the setter returns at once, without updating
                // CurrentTabItem, raising a change notification or recomputing layout. For
                // example, decrementing from 0 only resets the field.
                if (value < 0)
                {
                    _currentTabIndex = 0;
                    return;
                }

                _currentTabIndex = value;
                // Indexing TabList needs value < TabList.Count. Setting CurrentTabItem here may
                // emit analytics visit events before the notification below.
                CurrentTabItem = TabList?[CurrentTabIndex];
                this.OnPropertyChanged("CurrentTabIndex");
                // Order matters. The WebView for the new index is published first, then the flags
                // and widths are recomputed, which also reasserts CurrentTabItem for the same
                // index.
                HandleNewCurrentTabIndex();
                CalculateExpandWidthOfSelectedTab();
            }
        }

        /// <summary>
        /// It contains the updated width of the window
        /// </summary>
        public double WindowWidth
        {
            get { return _windowWidth; }
            set
            {
                // Changes smaller than 0.001 are treated as no change, so repeated resize events
                // with the same width do not trigger a full relayout.
                const double epsilon = 0.001;
                if (Math.Abs(_windowWidth - value) < epsilon)
                {
                    return;
                }
                _windowWidth = value;
                this.OnPropertyChanged("WindowWidth");
                // Recomputes the available width and visible-tab count first, then the per-tab
                // flags and widths that depend on them.
                UpdateWidthAvailable();
                CalculateExpandWidthOfSelectedTab();
            }
        }

        /// <summary>
		///  It contains the value determining whether we can add multiple tabs 
		/// </summary>
		public bool IsMultipleTabsAllowed
        {
            get { return _isMultipleTabsAllowed; }
            set
            {
                _isMultipleTabsAllowed = value;
                this.OnPropertyChanged("IsMultipleTabsAllowed");
            }
        }

        /// <summary>
        /// Current TabItem selected
        /// </summary>
        public TabItemViewModel CurrentTabItem
        {
            get { return _currentTabItem; }
            set
            {
                // Analytics move from the old tab to the new one only when both exist, the window
                // is active and their tab names differ. Assigning from null, assigning null or
                // reassigning a same-named tab just stores the value.
                if (_currentTabItem != null && value != null && !_isInactiveSessionDuration && _currentTabItem.TabProperties.Name != value.TabProperties.Name)
                {
                    ExitContextTabUrl(_currentTabItem);
                    EnterContextTabUrl(value);
                }
                _currentTabItem = value;
                OnPropertyChanged("CurrentTabItem");
            }
        }

        /// <summary>
        /// TabManagerViewModel
        /// </summary>
        public ITabManagerViewModel TabManagerViewModel 
        {
            get { return _tabManagerViewModel; }
            set
            {
                _tabManagerViewModel = value;
                this.OnPropertyChanged("TabManagerViewModel");
            }
        }

        /// <summary>
        /// Root node of the tab tree
        /// </summary>
        public NAryTreeNode<TabItemViewModel> RootNode { get; }

        /// <summary>
		///  Handler for the Open new tab button
		/// </summary>
        public ICommand CreateNewTabCommand
        {
            get
            {
                // Each read of the property builds a new RelayCommands wrapping the private
                // handler.
                return new RelayCommands((param) => ExecuteCreateNewTabCommand(param), null);
            }
        }

        /// <summary>
        /// Handler for the Tab Selection change
        /// </summary>
        public ICommand TabSelectionChanged
        {
            get
            {
                return new RelayCommands((param) => ExecuteTabSelectionChange(param), null);
            }
        }

        /// <summary>
		/// Handler for the Tab Bar load event
		/// </summary>
        public ICommand LoadTabBarCommand
        {
            get
            {
                return new RelayCommands((param) => ExecuteLoadTabBarCommand(param), null);
            }
        }

        /// <summary>
		/// Handler for the Open tabManager button
		/// </summary>
        public ICommand OpenTabManagerCommand
        {
            get
            {
                return new RelayCommands((param) => ExecuteOpenTabManagerCommand(param), null);
            }
        }

        /// <summary>
        /// to update service down, restricted etc status in database
        /// </summary>
        /// <param name="tabName">currently selected tab name</param>
        /// <param name="type">type of status</param>
        public void UpdateLastUrlStatus(string tabName, ConnectionInfoType type)
        {
            // Matches by tab name and updates the first match only. An unknown name changes
            // nothing.
            var tabToUpdate = TabList?.Where(x => x?.TabProperties.Name == tabName).FirstOrDefault();
            if (tabToUpdate != null) tabToUpdate.LastUrlStatus = type;
        }

        /// <summary>
        /// Dispose tabs from memory
        /// </summary>
        public override void Dispose()
        {
            // Disposes the WebView of each listed tab and empties the list. The tab tree itself is
            // left unchanged.
            if (TabList == null)
                return;

            foreach (var tab in TabList)
            {
                tab?.WebView.Dispose();
            }
            TabList.Clear();
        }
        
        /// <summary>
        /// Closes all tabs
        /// </summary>
		public void CloseAllTabs()
        {
            if( TabList == null ) return;
            
            // Each tab goes through the same close path as a user close, so tree removal,
            // persistence and index adjustment run per tab.
            foreach( var tab in TabList )
            {
                OnCloseRequest( this, new CloseTabEventArgs( tab, true, false ) );
            }

            // The final clear runs synchronously on the WPF dispatcher thread, because the
            // collection is bound to the UI.
            Application.Current.Dispatcher.Invoke( new Action( () => { TabList.Clear(); } ) );
		}
        
        private void ExecuteCreateNewTabCommand(object arg)
        {
            OnCreateNewTabCommandInvoked(arg, new CreateTabEventArgs());
        }

        private void ExecuteTabSelectionChange(object arg)
        {
            if (arg != null)
            {
                SelectionChangedEventArgs e = arg as SelectionChangedEventArgs;
                // Only the first added item is treated as the new selection. Events with no added
                // items are ignored.
                if (e?.AddedItems.Count >= 1)
                {
                    TabItemViewModel newTab = e?.AddedItems[0] as TabItemViewModel;

                    // raise the tab selected event
                    EventRaiser.Raise(OnTabSelectionChanged, this, new TabSelectionChangedArgs(newTab));
                    // The timestamp is set after subscribers to OnTabSelectionChanged have run.
                    // The tab manager list sorts on it.
                    newTab.LastAccessed = DateTime.UtcNow;
                }
            }
        }

        private void OnCreateNewTabCommandInvoked(object sender, CreateTabEventArgs e)
        {
            // In a restricted network, only requests that carry a URL are blocked with a warning.
            // A request without address-bar text still opens a tab.
            if ( e.AddressBarText != null && _networkMonitorService.IsInRestrictedNetwork() )
            {
                _alertViewModel.DisplayAlert(@"BrowsingRestricted", _networkMonitorService.GetBrowsingRestrictedMessageKey(), AlertType.Warning);
                return;
            }
            TabItemViewModel newTab = _tabItemViewModelFactory.Create();
            newTab.LastAccessed = DateTime.UtcNow;
            // The name comes from the tree's current node count; for example, an OverallNodeCount
            // of 4 yields "tab5". The name is the key used for persistence and lookups elsewhere
            // in this class.
            newTab.TabProperties = new TabItem()
            {
                Name = $"tab{1 + TabTree.OverallNodeCount}",
                Header = "New Tab",
                IsSelected = true
            };
            // When the request comes from a download handler, the sender carries the file
            // location. The tab then loads it and uses the file name as its header.
            DownloadHandlerEventArgs args = sender as DownloadHandlerEventArgs;
            if ( args?.Location != null )
            {
                newTab.WebView.Source = new Uri(args.Location);
                string header = Path.GetFileName(args.Location.ToString());
                newTab.TabProperties.Header = header;
            }
            newTab.CloseRequested += OnCloseRequest;
            newTab.SelectTab += OnSelectTab;
            // The home screen URL is read on every request but is only used in the third branch
            // below.
            string url = _corporateBookmarkService.GetHomeScreenUrlLink();

            // Branch precedence: explicit address-bar URL, then a requested tab view type, then an
            // enabled and non-empty home screen URL, and otherwise the built-in home page. An
            // address-bar URL overrides any download location set above.
            if ( e.AddressBarText != null )
            {
                newTab.WebView.Source = new Uri(e.AddressBarText);
                newTab.TabCurrentType = TabType.WebView;
                newTab.Url = e.AddressBarText;
                newTab.TabProperties.Header = e.TitleText;
                newTab.ActualUrl = e.AddressBarText;
            }
            else if ( e.TabViewType != null )
            {
                newTab.TabCurrentType = e.TabViewType.Value;
                // Non-WebView tab types get their favicon and header from the tab itself. WebView
                // tabs keep the "New Tab" header.
                if( !newTab.TabCurrentType.Equals( TabType.WebView ) )
                {
                    TabHelper.GetTabInfoByType( newTab.TabCurrentType );
                    newTab.SetTabFaviconAndHeader();
                }
            }
            else if ( _corporateBookmarkService.IsHomeScreenUrlEnabled() && !String.IsNullOrEmpty( url ) )
            {
                newTab.WebView.Source = new Uri( url );
                newTab.Url = url;
                newTab.TabCurrentType = TabType.WebView;
            }
            else
            {
                newTab.TabCurrentType = TabType.HomePage;
            }

            // New tabs from this path are top-level, that is, children of the root node.
            TabTree.AddNode(newTab, this.RootNode);
            // The list is rebuilt before selection because SelectTheRecentlyAddedTab indexes into
            // the new list. Layout is recomputed last.
            BuildTabList();
            SelectTheRecentlyAddedTab();
            CalculateExpandWidthOfSelectedTab();

            //Add Tab Details to DB
            if (newTab != null)
            {
                // Get tab detailed info.
                var url1 = newTab.Url;
                var title1 = newTab.TabProperties.Header?.ToString() ?? string.Empty;
                var tabName = newTab.TabProperties.Name;
                var tabType = newTab.TabCurrentType.ToString();
                var parentId = 0;
                // Parent id 0 marks a top-level tab in the stored record.
                _tabManagementService.AddNewTab(GetTabModel(url1, title1, tabName, tabType, parentId));
            }
        }

        private void EnterContextTabUrl( TabItemViewModel tab )
        {
            if( tab == null )
            {
                return;
            }

            // Track visit start event only for WebView tab
            if( tab.TabCurrentType.Equals( TabType.WebView ) )
            {
                // Only WebView tabs are tracked. Other tab types produce no visit events.
                _analyticsManager.OnVisitStartEvent( tab.Url );
            }
        }

        private void ExitContextTabUrl( TabItemViewModel tab )

        {
            if( tab == null )
            {
                return;
            }

            // Track visit end event only for WebView tab
            if( tab.TabCurrentType.Equals( TabType.WebView ) )
            {
                // Mirrors EnterContextTabUrl. A visit end is recorded only for WebView tabs.
                _analyticsManager.OnVisitEndEvent( tab.Url );
            }
        }

        private void OnSelectTab(object sender, EventArgs e)
        {
            TabItemViewModel tabItemVM = sender as TabItemViewModel;
            if (tabItemVM != null)
            {
                tabItemVM.LastAccessed = DateTime.UtcNow;

                // TabProperties.TabIndex is kept equal to the tab's list position by
                // CalculateExpandWidthOfSelectedTab, so it can be used directly as the new index.
                CurrentTabIndex = tabItemVM.TabProperties.TabIndex;

                // Selecting a tab from the tab manager list closes that list.
                TabManagerViewModel.IsTabListVisible = false;
                OnPropertyChanged("CurrentTabIndex");
            }
        }

        /// <summary>
        /// This method should update the CurrentWebView in the BrowserViewModel with the WebView for the CurrentTabIndex
        /// This method should also initiate the update for the NavBarViewModel
        /// </summary>
        private void HandleNewCurrentTabIndex()
        {
            // Publishes nothing when the tab at the index has a blank name. Otherwise listeners
            // receive the selected tab's WebView through the aggregator.
            if (TabList != null && TabList[CurrentTabIndex] != null && !String.IsNullOrWhiteSpace(TabList[CurrentTabIndex].TabProperties.Name))
            {
                WebViewChangedEventArgs newWebViewEvent = new WebViewChangedEventArgs(TabList[CurrentTabIndex].WebView);
                EventAggregator.Instance.PublishWebViewChanged(this, newWebViewEvent);
            }
        }

        private void CalculateExpandWidthOfSelectedTab()
        {
            if (TabList == null)
                return;

            // Every tab's flags are reset and then reassigned, so each pass leaves exactly one
            // role per tab. Example: with _maxVisibleTabs 5, 8 tabs and index 2 selected, index 1
            // is previous, 3 is next, 0 and 4 to 7 are default, and 5 to 7 are also hidden.
            IsSelectedTabLastTab = false;
            for (int tabIndex = 0; tabIndex < TabList.Count; tabIndex++)
            {
                if (TabList[tabIndex] != null)
                {
                    // Renumbers every tab to its list position. OnSelectTab relies on this after
                    // the list is rebuilt.
                    TabList[tabIndex].TabProperties.TabIndex = tabIndex;
                    TabList[tabIndex].TabProperties.IsSelected = false;

                    TabList[tabIndex].IsSelectedTab = false;
                    TabList[tabIndex].IsPreviousToSelectedTab = false;
                    TabList[tabIndex].IsNextToSelectedTab = false;
                    TabList[tabIndex].IsDefaultTab = false;
                    TabList[tabIndex].IsTabVisible = true;
                    TabList[tabIndex].IsFavIconVisible = true;

                    if (tabIndex == CurrentTabIndex)
                    {
                        TabList[tabIndex].IsSelectedTab = true;
                        TabList[tabIndex].TabProperties.IsSelected = true;
                        // Goes through the setter, so a selection change reached here also emits
                        // analytics visit events.
                        CurrentTabItem = TabList[tabIndex];

                        // The selected tab counts as last when it is the final visible slot. For
                        // example, with 3 tabs and a limit of 10, that is index 2; with 8 tabs and
                        // a limit of 5, it is index 4.
                        if (tabIndex == Math.Min(TabList.Count - 1, _maxVisibleTabs - 1))
                        {
                            IsSelectedTabLastTab = true;
                        }
                    }
                    else if (tabIndex == CurrentTabIndex - 1 && tabIndex < _maxVisibleTabs - 1)
                    {
                        TabList[tabIndex].IsPreviousToSelectedTab = true;
                    }
                    else if (tabIndex == CurrentTabIndex + 1 && tabIndex < _maxVisibleTabs)
                    {
                        TabList[tabIndex].IsNextToSelectedTab = true;
                    }
                    else
                    {
                        TabList[tabIndex].IsDefaultTab = true;
                    }

                    if (tabIndex >= _maxVisibleTabs)
                    {
                        TabList[tabIndex].IsTabVisible = false;
                    }

                    // The width is set before the visibility check below, because that check reads
                    // the new width.
                    CalculateAndModifyWidthOfTab(TabList[tabIndex]);
                    ShowOrHideCloseBtnAndFavIconOfTab(TabList[tabIndex]);
                }
            }
        }

        private void CalculateAndModifyWidthOfTab(TabItemViewModel tab)
        {
            if (tab == null)
                return;

            // Tabs past the visible limit collapse to zero width instead of being removed from the
            // list.
            if (!tab.IsTabVisible)
            {
                tab.TabProperties.Width = 0;
                return;
            }

            // Applies the widths computed for the whole strip, with a floor of 30. For example, a
            // computed standard width of 0 still yields 30.
            tab.TabProperties.Width = Math.Max(MinimumTabWidth, tab.IsSelectedTab ? _expandedTabWidth : _standardTabWidth);
        }

        private void ShowOrHideCloseBtnAndFavIconOfTab(TabItemViewModel tab)
        {
            if (tab == null)
                return;

            // At 60 or less, the selected tab shows only its close button, and other tabs show
            // favicon and title without a close button. Wider tabs show all three.
            if (tab.TabProperties.Width <= 60)
            {
                tab.IsFavIconVisible = !tab.IsSelectedTab;
                tab.IsCloseBtnVisible = tab.IsSelectedTab;
                tab.IsTitleVisible = !tab.IsSelectedTab;
            }
            else
            {
                tab.IsFavIconVisible = true;
                tab.IsCloseBtnVisible = true;
                tab.IsTitleVisible = true;
            }
        }

        private void UpdateWidthAvailable()
        {
            // 260 is held back from the window width for the rest of the strip. For example, a
            // window width of 1260 leaves 1000.
            TotalWidthAvailableForTabs = (WindowWidth - 260);
            CalculateMinFittingTabs();
        }

        //Calculates the min number of tabs that can fit within the Visible Window
        private void CalculateMinFittingTabs()
        {
            // Space for the expanded tab is reserved when there is no current tab or the current
            // tab is visible.
            int expandedTabFactor = (CurrentTabItem?.IsTabVisible ?? true) ? 1 : 0;
            // Counts how many minimum-width tabs fit after that reservation, truncated to an
            // integer. Example: (1000 - 40) / 30 = 32, and the increment below makes it 33.
            _maxVisibleTabs = (int)((TotalWidthAvailableForTabs - ExpandedTabWidth * expandedTabFactor) / MinimumTabWidth);
            _maxVisibleTabs++;      // To Show the Add button

            CalculateAndModifyWidthOfAllTabs();
        }

        private void CalculateAndModifyWidthOfAllTabs()
        {
            if (TabList == null)
                return;
            
            // Only tabs inside the visible limit share the width, and the selected one is left out
            // of standardFittingTabs when there is one.
            int minFittingTabs = Math.Min(TabList.Count, _maxVisibleTabs);
            int standardFittingTabs = (CurrentTabItem?.IsSelectedTab ?? true) ? minFittingTabs - 1 : minFittingTabs;

            // To handle two cases:
            // 1/ All the tabs can easily fit in if we decrease the width of a non-selected tab below StandardTabWidth
            // 2/ We don't have enough space to fit all the tabs and expanded tab, and all tabs have MinimumTabWidth. Also, we keep the same width as before for the expanded tab for learnability.
            _standardTabWidth = Math.Round(Math.Min(TotalWidthAvailableForTabs / minFittingTabs, StandardTabWidth), 2);
            // Example: 1000 px and 4 tabs give min(250, 240) = 240, so expanded is 240 and the
            // others get min(760 / 3, 240) = 240. With 10 tabs, each gets 100 and the others get
            // 900 / 9 = 100.
            _expandedTabWidth = Math.Round(Math.Max(ExpandedTabWidth, _standardTabWidth));
            // With a positive width and an empty list, the first division gives infinity, so the
            // widths start at 240. standardFittingTabs is then -1 or 0, so the standard width
            // becomes 0.
            _standardTabWidth = standardFittingTabs > 0 ? Math.Round(Math.Min((TotalWidthAvailableForTabs - _expandedTabWidth) / standardFittingTabs, StandardTabWidth), 2) : 0;
        }

        private void OnCloseRequest( object sender, EventArgs e )
        {
            CloseTabEventArgs closeTabEventArgs = e as CloseTabEventArgs;

            if (closeTabEventArgs != null)
            {
                // Closing the only tab closes the browser window instead, unless the arguments ask
                // to skip that. The tab's record is deleted and the method returns before any
                // disposal or tree change.
                if (TabList != null && TabList.Count == 1 && !closeTabEventArgs.IsSkipBrowserClose)
                {
                    //Close the Browser
                    string tabName = TabList[0]?.TabProperties.Name;
                    _tabManagementService.DeleteTab( tabName );
                    CloseWindowCommandEventArgs closeWindowCommandEventArgs = new CloseWindowCommandEventArgs();
                    EventAggregator.Instance.PublishCloseWindowCommand(sender, closeWindowCommandEventArgs);
                    return;
                }
                TabItemViewModel tabItemVM = closeTabEventArgs.Element as TabItemViewModel;

                if ( tabItemVM == null )
                {
                    return;
                }

                // The WebView is disposed before the node leaves the tree. The node is looked up
                // now, while the tab is still in it.
                tabItemVM.WebView.Dispose();

                var nodeToBeDeleted = TabTree.FindNode(RootNode, tabItemVM);

                // When the selected tab closes, selection moves to a neighbour while the old list
                // is still current. The last tab selects the one before it; any other selects the
                // one after it.
                if (tabItemVM.IsSelectedTab)
                {
                    if ( TabList != null )
                    {
                        // Example: tabs A, B, C with B selected. The index becomes 2, so
                        // CurrentTabItem is C. After the rebuild the list is A, C, and IndexOf(C)
                        // restores index 1.
                        if ( CurrentTabIndex == TabList.Count() - 1)
                        {
                            CurrentTabIndex--;
                            OnPropertyChanged("CurrentTabIndex");
                        }
                        else
                        {
                            CurrentTabIndex++;
                            OnPropertyChanged("CurrentTabIndex");
                        }
                    }
                }

                // Removing the node moves its children up to its parent, so they stay in the
                // rebuilt list.
                if (nodeToBeDeleted != null)
                {
                    TabTree.RemoveNode(nodeToBeDeleted);
                }

                // Only manual closes remove the stored tab record. Other closes leave it in the
                // service.
                if ( closeTabEventArgs.IsManualClose )
                {
                    _tabManagementService.DeleteTab( tabItemVM.TabProperties.Name );
                }

                // Clears Search Entered By user
                EventRaiser.Raise(EventAggregator.Instance.ClearSearchedTextEventHandler, null, tabItemVM.TabCurrentType.ToString());
            }
            
            // The rebuild runs even when the arguments are not CloseTabEventArgs, in which case
            // nothing was removed.
            BuildTabList();
            // The selected item is located again in the rebuilt list. If it is gone, the old index
            // is clamped to the last valid position.
            int newTabIndex = TabList.IndexOf(CurrentTabItem);
            if (newTabIndex >= 0)
            {
                CurrentTabIndex = newTabIndex;
            }
            else if (TabList.Count > 0)
            {
                CurrentTabIndex = Math.Min(CurrentTabIndex, TabList.Count - 1);
            }
            CalculateExpandWidthOfSelectedTab();
        }

        private void OnTabChanged(object sender, WebViewChangedEventArgs e)
        {
            if (TabList != null && e.WebView != null )
            {
                TabList[CurrentTabIndex].WebView = e.WebView;
            }
        }

        private void OnWindowWidthChanged(object sender, WindowWidthChangedEventArgs e)
        {
            WindowWidth = e.WindowWidth;
        }

        private void OnCreateNewTabRequested(object sender, CreateTabEventArgs e)
        {
            OnCreateNewTabCommandInvoked(sender, e);
        }

        private void OnNewChildTabRequested(object sender, string newUrl)
        {
            // Child tabs are ignored unless multiple tabs are allowed. That flag stays false until
            // the tab bar load command has run.
            if (!_isMultipleTabsAllowed) return;

            TabItemViewModel newTab = _tabItemViewModelFactory.Create();
            newTab.LastAccessed = DateTime.UtcNow;
            newTab.TabProperties = new TabItem()
            {
                Name = $"tab{1 + TabTree.OverallNodeCount}",
                Header = "New Tab",
                IsSelected = true
            };
            // The Uri constructor throws UriFormatException unless newUrl is an absolute URI, so
            // the caller must supply one.
            newTab.WebView.Source = new Uri(newUrl);
            newTab.TabCurrentType = TabType.WebView;
            newTab.CloseRequested += OnCloseRequest;
            newTab.SelectTab += OnSelectTab;

            if (TabList != null && TabTree != null)
            {
                // The new tab becomes a child of whichever tab is selected, so it follows the
                // parent's subtree in the depth-first list.
                TabItemViewModel currentSelectedTab = TabList[CurrentTabIndex];
                if (currentSelectedTab != null)
                {
                    var nodeToBeAdded = TabTree.FindNode(RootNode, currentSelectedTab);
                    TabTree.AddNode(newTab, nodeToBeAdded);
                    BuildTabList();
                    // Relies on CurrentTabIndex still pointing at the parent; see the calculation
                    // in SelectTheRecentlyAddedChildTab.
                    SelectTheRecentlyAddedChildTab(nodeToBeAdded);
                    CalculateExpandWidthOfSelectedTab();
                    if (newTab != null)
                    {
                        // Get tab detailed info.
                        var url = newTab.Url;
                        var title = newTab.TabProperties.Header.ToString();
                        var tabName = newTab.TabProperties.Name;
                        var tabType = newTab.TabCurrentType.ToString();

                        // The parent's stored record is looked up by name so the child's record
                        // can carry its id as ParentTabId.
                        var parentTab = _tabManagementService.GetTab( currentSelectedTab.TabProperties.Name );
                        _tabManagementService.AddNewTab(GetTabModel(url, title, tabName, tabType, parentTab.Id));
                    }
                }
            }
        }

        private void OnFavIconChanged(object sender, FaviconChangedEventArgs e)
        {
            NavBarViewModel currentNavBarViewModel = sender as NavBarViewModel;

            BookmarkModel bookMarkModel = new BookmarkModel();

            if (currentNavBarViewModel?.BookmarkIconSource == "/Assets/Bookmarked.png")
            {
                bookMarkModel.FavIcon = e.FavIconUrl == "/Assets/SurfTabDefaultFavIcon.png" ? "/Assets/DratavoSurfIcon.png" : e.FavIconUrl;
                bookMarkModel.Url = currentNavBarViewModel.Address;
                _personalBookmarkService.UpdateBookmarkedFavIcon(bookMarkModel);
            }

        }

        private void ExecuteLoadTabBarCommand(object arg)
        {
            Model.Configuration.SurfConfiguration config = _surfPayloadService.GetPayloadConfig();
            // Kiosk mode counts as enabled only when the setting is exactly true. A missing
            // configuration or null path means it is off.
            IsKioskModeEnabled = config?.CvPayloadList?.CvPayload?.ApplicationSettings?.EnableKioskMode == true;
            // Equivalent to: not kiosk, or kiosk with AllowMultipleTabs true or absent. So only an
            // explicit false in kiosk mode blocks extra tabs.
            IsMultipleTabsAllowed = !IsKioskModeEnabled || (IsKioskModeEnabled && (config?.CvPayloadList?.KioskModeSettings?.AllowMultipleTabs ?? true));
        }

        private void SelectTheRecentlyAddedTab()
        {
            // When OpenNewTabInBackground is true, a new tab is added without taking the
            // selection. Null or false means it is selected.
            bool? isAlwaysOpenOnNewTab = _surfPayloadService.GetPayloadConfig()?.CvPayloadList?.CvPayload?.ApplicationSettings?.OpenNewTabInBackground;
            if (TabList == null)
            {
                return;
            }
            // A lone tab is always selected, even when tabs open in the background.
            if (TabList.Count == 1)
            {
                CurrentTabIndex = 0;
            }
            else if (isAlwaysOpenOnNewTab == null || isAlwaysOpenOnNewTab == false)
            {
                // Selects the last list entry, which assumes the new top-level tab is placed last
                // in the depth-first order.
                CurrentTabIndex = TabList.Count() - 1;
                OnPropertyChanged("CurrentTabIndex");
            }
        }

        private void SelectTheRecentlyAddedChildTab(NAryTreeNode<TabItemViewModel> parentTabItem)
        {
            bool? isAlwaysOpenOnNewTab = _surfPayloadService.GetPayloadConfig()?.CvPayloadList?.CvPayload?.ApplicationSettings?.OpenNewTabInBackground;

            if (parentTabItem != null && (isAlwaysOpenOnNewTab == null || isAlwaysOpenOnNewTab == false))
            {
                // The new child sits after the parent and all its earlier descendants in the
                // depth-first list, so adding the parent's descendant count to the current index
                // (the parent's position) lands on it. Example: parent at index 2 with three
                // descendants, the new one being the third, selects index 5. This holds only when
                // the parent was the selected tab.
                CurrentTabIndex += TabTree.TraverseDepthFirst(parentTabItem).Count - 1;
                OnPropertyChanged("CurrentTabIndex");
            }
        }
        
        private void BuildTabList()
        {
            // Rebuilds the flat list from the whole tree in depth-first order, so children follow
            // their parent.
            TabList = TabTree.TraverseDepthFirst(RootNode);
            // Removes the first traversal entry, the root's tab, which is not shown as a tab.
            TabList.RemoveAt(0);
            // The tab count has changed, so the visible-tab count and widths are recomputed before
            // the list is shared.
            UpdateWidthAvailable();
            // The tab manager receives the same collection instance as TabList.
            TabManagerViewModel.TabList = TabList;
        }

		/// <summary>
		/// Returns the tab model
		/// </summary>
		/// <param name="url">URL</param>
		/// <param name="title">Title</param>
		/// <param name="tabName">Tab name</param>
		/// <param name="tabType">Tab type</param>
		/// <param name="parentId">Parent tab id</param>
		/// <returns></returns>
		private TabModel GetTabModel(string url, string title, string tabName, string tabType, int parentId)
        {
            // Maps the given values one-to-one onto a TabModel for the tab management service.
            return new TabModel
            {
                Url = url,
                Title = title,
                TabName = tabName,
                TabType = tabType,
                ParentTabId = parentId
            };
        }

        private void ExecuteOpenTabManagerCommand(object arg)
        {
            // Does nothing while the tab manager reports it was just closed. Otherwise it toggles
            // the list's visibility.
            if (!TabManagerViewModel.IsTabManagerJustClosed)
            {
                TabManagerViewModel.IsTabListVisible = !TabManagerViewModel.IsTabListVisible;
                // Lists the non-selected tabs, most recently accessed first, and appends the
                // current tab at the end. The list is rebuilt even when the toggle hides it.
                ObservableCollection<TabItemViewModel> otherTabList = new ObservableCollection<TabItemViewModel>(TabList.Where(tab => !tab.IsSelectedTab).OrderByDescending(x => x.LastAccessed));
                otherTabList.Add(CurrentTabItem);
                TabManagerViewModel.TabList = otherTabList;
            }
        }

        private void OnWindowDeactivated(object sender, EventArgs e)
        {
            // The flag is set first so that selection changes while the window is inactive emit no
            // visit events. The current visit is then ended once.
            _isInactiveSessionDuration = true;
            if (CurrentTabItem != null)
            {
                CurrentTabItem.IsActive = false;
            }
            ExitContextTabUrl( CurrentTabItem );
        }

        private void OnWindowActivated(object sender, EventArgs e)
        {
            // A visit restarts only if a deactivation ended one. An activation without a prior
            // deactivation emits nothing.
            if (_isInactiveSessionDuration)
            {
                EnterContextTabUrl( CurrentTabItem );
            }

            if (CurrentTabItem != null)
            {
                CurrentTabItem.IsActive = true;
            }
            // Cleared last, so the CurrentTabItem setter resumes emitting visit events only after
            // the current visit has restarted.
            _isInactiveSessionDuration = false;
        }
    }
}
