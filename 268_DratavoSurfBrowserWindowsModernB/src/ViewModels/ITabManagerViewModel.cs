/*
 * Describes a tab manager list with search text, a selected index, visibility and just-closed
 * flags, and load and close commands, and it does not extend IViewModelBase.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public interface ITabManagerViewModel
    {
        bool IsTabListVisible {  get; set; } 
        string SearchText {  get; set; } 
        int SelectedIndex { get; set; }
        ObservableCollection<TabItemViewModel> TabList { get; set; }
        bool IsTabManagerJustClosed { get; set; }
        ICommand LoadTabManagerCommand { get; }
        ICommand CloseTabManagerCommand {  get; }
    }
}
