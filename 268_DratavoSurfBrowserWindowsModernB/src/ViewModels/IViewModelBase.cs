/*
 * Sets the base contract of property-change notification plus a Dispose method, without
 * implementing IDisposable.
 */
using System.ComponentModel;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public interface IViewModelBase
    {
        event PropertyChangedEventHandler PropertyChanged;
        void Dispose();
    }
}
