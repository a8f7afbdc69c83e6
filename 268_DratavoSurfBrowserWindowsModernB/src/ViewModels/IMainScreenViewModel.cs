/*
 * Describes the main screen's open, close and visibility, a close-window command and the nested
 * navigation bar view model.
 */
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public interface IMainScreenViewModel : IViewModelBase
    {
        ICommand CloseWindowRequestCommand { get; }
        INavBarViewModel NavBarViewModelInstance { get; set; }
        bool IsVisible { get; set; }
        void CloseMainScreen();
        void OpenMainScreen();
    }
}
