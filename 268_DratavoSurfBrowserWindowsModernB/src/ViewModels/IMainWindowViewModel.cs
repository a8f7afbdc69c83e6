/*
 * Composes the main window from child view models for alerts, window controls, the main screen and
 * the login screen, with commands for loading, closing and window state changes.
 */
using Microsoft.Web.WebView2.Wpf;
using System.Windows;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public interface IMainWindowViewModel : IViewModelBase
    {
        IAlertViewModel AlertViewModel { get; set; }
        IWindowControlsViewModel WindowControlsViewModelInstance { get; set; }
        IMainScreenViewModel MainScreenViewModel { get; set; }
        ILoginScreenViewModel LoginScreenViewModel { get; set; }
        ICommand LoadMainWindowCommand { get; }
        ICommand CloseWindowRequestCommand { get; }
        ICommand WindowStateChangedCommand { get; }
    }
}
