/*
 * Offers close, maximize-or-restore and minimize commands with an IsMaximized flag.
 */
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public interface IWindowControlsViewModel
    {
        bool IsMaximized { get; set; }
        ICommand CloseWindowCommand { get; }
        ICommand MaximizeRestoreCommand { get; }
        ICommand MinimizeWindowCommand { get; }
    }
}
