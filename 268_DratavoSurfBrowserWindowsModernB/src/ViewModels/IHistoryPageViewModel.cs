/*
 * Describes a history page with a bindable list of item view models, a search term with search and
 * clear commands, and a scroll command. It also has a clear-all action behind a three-dot menu
 * with open and close commands, and a no-records flag.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public interface IHistoryPageViewModel : IViewModelBase
    {
        ICommand ScrollChangedCommand { get; }
        ICommand PageLoadedCommand { get; }
        ICommand SearchTextCommand { get; }
        ICommand ClearSearchTermCommand { get; }
        ICommand ClearAllHistoryCommand { get; }
        ICommand OpenClearAllThreeDotMenuCommand { get; }
        ICommand CloseClearAllThreeDotMenuCommand { get; }
        bool IsClearAllMenuOpen { get; set; }
        ObservableCollection<HistoryPageItemViewModel> Items { get; set; }
        string SearchTerm { get; set; }
        bool IsNoRecordAvailable { get; set; }
        string ImageIcon { get; set; }

    }
}
