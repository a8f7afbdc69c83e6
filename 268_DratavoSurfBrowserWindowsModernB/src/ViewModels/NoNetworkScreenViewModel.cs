using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using System;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// Contains the properties for displaying the no network screen.
    /// </summary>
    public class NoNetworkScreenViewModel : ViewModelBase, INoNetworkScreenViewModel
    {
        /// <summary>
        /// Instance variable INetworkMonitorService
        /// </summary>
        private readonly INetworkMonitorService networkMonitorService;

        /// <summary>
        /// Instance variable for boolean value
        /// </summary>
        private bool isVisible;

        /// <summary>
        /// Parameterized Constructor that initialize the instance variable
        /// </summary>
        /// <param name="windowControlsViewModel">The window controls view model.</param>
        /// <param name="networkMonitorService">The network monitor service.</param>
        public NoNetworkScreenViewModel(IWindowControlsViewModel windowControlsViewModel, INetworkMonitorService networkMonitorService)
        {
            // Unlike the other dependencies, the window controls are exposed through a settable
            // property, so they can be replaced after construction.
            WindowControlsViewModel = windowControlsViewModel ?? throw new ArgumentNullException(nameof(windowControlsViewModel));
            this.networkMonitorService = networkMonitorService ?? throw new ArgumentNullException(nameof(networkMonitorService));
        }

        /// <summary>
        /// Gets the reload command.
        /// </summary>
        public ICommand ReloadCommand
        {
            get
            {
                return new RelayCommands((parameter) => OnPageLoad(parameter), null);
            }
        }

        /// <summary>
        /// Gets or sets the handler raised when the internet is available again.
        /// </summary>
        public EventHandler<EventArgs> InternetBackHandler { get; set; }

        /// <summary>
        /// Gets or sets the WindowControlsViewModel property.
        /// </summary>
        public IWindowControlsViewModel WindowControlsViewModel { get; set; }

        /// <summary>
        /// Gets or sets the IsVisible property.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                // The notice is raised even when the value does not change, so Open or Close
                // always refresh the binding.
                isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Function to be called on Close button click.
        /// </summary>
        public void Close()
        {
            IsVisible = false;
        }

        /// <summary>
        /// Function to be called on Open button click.
        /// </summary>
        public void Open()
        {
            IsVisible = true;
        }

        /// <summary>
        /// Raises the internet back handler when the internet is available.
        /// </summary>
        private void OnPageLoad(object parameter)
        {
            // When the connection is still down, Reload does nothing and the screen stays as it
            // is.
            if (networkMonitorService.IsInternetAvailable())
            {
                // The handler is copied to a local first, so a change to the property during the
                // check cannot cause a null call.
                var handler = InternetBackHandler;
                if (handler == null)
                {
                    return;
                }
                EventRaiser.Raise(handler, this, EventArgs.Empty);
            }
        }
    }
}
