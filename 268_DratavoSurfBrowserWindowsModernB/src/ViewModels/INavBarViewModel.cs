/*
 * Exposes the nav bar's user info view model and its three-dot Button control.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public interface INavBarViewModel : IViewModelBase
    {
        IUserInfoViewModel UserInfoViewModel { get; set; }
        Button ThreeDotButton { get; set; }
    }
}
