/*
 * Describes a login screen that opens, closes and logs out, and reports its result through a
 * settable handler carrying a DeviceUserPerson.
 */
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using Dratavo.SurfBrowser.WindowsModern.Model;
using System;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public interface ILoginScreenViewModel : IViewModelBase
    {
        EventHandler<EventArgs<DeviceUserPerson>> ResponseHandler { get; set; }
        bool IsVisible { get; set; }
        void InitiateLogout();
        void CloseLoginScreen();
		void OpenLoginScreen();
    }
}
