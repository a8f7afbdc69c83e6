/*
 * Exposes an app catalog as a bindable list of items, with commands for page load, item selection,
 * key presses and closing a bookmark popup, plus a nested bookmark folder view model and its popup
 * visibility flag.
 */
using Dratavo.SurfBrowser.WindowsModern.Model;
using Dratavo.SurfBrowser.WindowsModern.Model.Configuration;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public interface IAppCatalogViewModel : IViewModelBase
    {
        ICommand PageLoadedCommand { get; }
        ICommand OnItemSelectedCommand { get; }
        ICommand CloseBookmarkPopupCommand { get; }
        ICommand KeyDownEventCommand { get; }
        ObservableCollection<AppCatalogModel> ListItems { get; set; }
        IBookmarkFolderViewModel BookmarkFolderViewModelInstance { get; set; }
        bool IsBookmarkFolderPopupVisible { get; set; }

    }
}
