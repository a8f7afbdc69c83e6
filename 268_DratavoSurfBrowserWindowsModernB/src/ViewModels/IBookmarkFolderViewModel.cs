/*
 * Exposes a named bookmark folder as a bindable list with load and selection commands, and it does
 * not extend IViewModelBase.
 */
using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels 
{
    public interface IBookmarkFolderViewModel
    {
        ICommand PageLoadedCommand { get; }
        ICommand OnItemSelectedCommand { get; }
        ObservableCollection<Bookmark> ListItems { get; set; }
        string FolderName { get; set; }

    }
}
