/*
 * Opens and closes a no-network screen, with a settable InternetBackHandler delegate.
 */
using System;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public interface INoNetworkScreenViewModel : IViewModelBase
    {
        EventHandler<EventArgs> InternetBackHandler {  get; set; }
        void Close();
        void Open();
    }
}
