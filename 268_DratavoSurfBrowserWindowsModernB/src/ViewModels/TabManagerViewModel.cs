using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// The list of all open tabs (most recently used first), searchable by title and address;
    /// choosing one selects that tab.
    /// </summary>
    public class TabManagerViewModel : ViewModelBase, ITabManagerViewModel
    {
        /// <summary>
        /// _allTabs holds every tab handed in; _tabList is the filtered copy that TabList returns
        /// and ApplySearch rebuilds.
        /// </summary>
        private ObservableCollection<TabItemViewModel> _allTabs = new ObservableCollection<TabItemViewModel>();
        private ObservableCollection<TabItemViewModel> _tabList = new ObservableCollection<TabItemViewModel>();
        private bool _isTabListVisible;
        private string _searchText = string.Empty;
        private int _selectedIndex = -1;

        public bool IsTabListVisible
        {
            get => _isTabListVisible;
            set
            {
                if (_isTabListVisible && !value)
                {
                    // The click that closed the list must not reopen it at once.
                    IsTabManagerJustClosed = true;
                }

                _isTabListVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IsTabManagerJustClosed { get; set; }

        public string SearchText
        {
            get => _searchText;
            set
            {
                // Null is stored as empty, which ApplySearch treats as no filter.
                _searchText = value ?? string.Empty;
                OnPropertyChanged();
                ApplySearch();
            }
        }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                _selectedIndex = value;
                OnPropertyChanged();
                // An index outside the filtered list, such as -1 for a cleared selection, is
                // stored but selects no tab.
                if (value >= 0 && value < _tabList.Count)
                {
                    var tab = _tabList[value];
                    tab.SelectTab?.Invoke(tab, EventArgs.Empty);
                }
            }
        }

        public ObservableCollection<TabItemViewModel> TabList
        {
            get => _tabList;
            set
            {
                // The value set is not what the getter returns: it becomes the unfiltered source,
                // and TabList then yields a new filtered collection.
                _allTabs = value ?? new ObservableCollection<TabItemViewModel>();
                ApplySearch();
            }
        }

        /// <summary>
        /// A new command instance is created on every read.
        /// </summary>
        public ICommand LoadTabManagerCommand => new RelayCommands(_ =>
        {
            IsTabManagerJustClosed = false;
            // Clearing the search runs ApplySearch, so the list opens showing every tab.
            SearchText = string.Empty;
        });

        public ICommand CloseTabManagerCommand => new RelayCommands(_ => IsTabListVisible = false);

        private void ApplySearch()
        {
            // A new collection replaces the old one, so bindings follow only through the TabList
            // change notice. Null tabs are dropped, a blank search keeps all, and matching is a
            // case-insensitive substring of the header text or the address.
            _tabList = new ObservableCollection<TabItemViewModel>(_allTabs.Where(tab => tab != null && (string.IsNullOrWhiteSpace(_searchText)
                || (tab.TabProperties?.Header?.ToString() ?? string.Empty).IndexOf(_searchText, StringComparison.OrdinalIgnoreCase) >= 0
                || (tab.Url ?? string.Empty).IndexOf(_searchText, StringComparison.OrdinalIgnoreCase) >= 0)));
            OnPropertyChanged(nameof(TabList));
        }
    }
}
