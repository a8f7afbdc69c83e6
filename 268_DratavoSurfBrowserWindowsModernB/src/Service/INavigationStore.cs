/*
 * Holds the current view model and announces when it changes.
 */
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;
using System;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service
{
    public interface INavigationStore
    {
        IViewModelBase CurrentViewModel { get; set; }
        /// <summary>
        /// Carries no arguments, so handlers read CurrentViewModel afterward.
        /// </summary>
        event Action CurrentViewModelChanged;

        void NavigateTo(IViewModelBase viewModel);
    }
}
