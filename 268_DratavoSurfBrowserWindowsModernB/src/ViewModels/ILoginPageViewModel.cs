/*
 * Exposes a login page's visibility, a start-login command and a settable LoginInitiated delegate.
 */
using System;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public interface ILoginPageViewModel : IViewModelBase
    {
        EventHandler<EventArgs> LoginInitiated { get; set; }
        bool IsLoginPageVisible {  get; set; }
        ICommand InitiateLoginCommand { get; }
    }
}
