/*
 * Exposes a displayed user name, visibility and just-closed flags, and a close command.
 */
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public interface IUserInfoViewModel
    {
        string DisplayedName { get; set; }
        bool IsUserInfoVisible { get; set; }
        bool IsUserInfoJustClosed { get; set; }
        ICommand OnCloseCommand { get; }
    }
}
