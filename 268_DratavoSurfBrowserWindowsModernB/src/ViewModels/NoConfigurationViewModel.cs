using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using System;
using System.Windows;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    ///  Contains the properties for displaying the no configuration message.
    /// </summary>
    public class NoConfigurationViewModel : ViewModelBase
    {
        /// <summary>
        /// Constant variable for the resource key of the configuration changed reason.
        /// </summary>
        private const string ServerConfigurationReasonText = "ServerConfigurationReasonText";

        /// <summary>
        /// Instance variable for No Configuration title text.
        /// </summary>
        private string titleText = "NoConfigurationMessage";

        /// <summary>
        /// Instance variable for No Configuration description text.
        /// </summary>
        private string descText = "ApplyConfigurationMessage";

        /// <summary>
        /// Instance variable for IWindowControlsViewModel.
        /// </summary>
        private IWindowControlsViewModel windowControlsViewModelInstance;

        /// <summary>
        /// Instance variable for Download To Cancel.
        /// </summary>
        private readonly IDownloadHelperService downloadHelperService;

        /// <summary>
        /// Instance variable for Tab Bar ViewModel
        /// </summary>
        private readonly ITabBarViewModel tabBarViewModel;

        /// <summary>
        /// Parameterize construtor which initialize the instance variable.
        /// </summary>
        /// <param name="windowControlsViewModelInstance">The window controls view model.</param>
        /// <param name="downloadHelperService">The download helper service.</param>
        /// <param name="tabBarViewModel">The tab bar view model.</param>
        public NoConfigurationViewModel(IWindowControlsViewModel windowControlsViewModelInstance,
            IDownloadHelperService downloadHelperService, ITabBarViewModel tabBarViewModel)
        {
            // Each dependency is checked here so that a missing registration fails when the view
            // model is built, not later when the page loads.
            this.windowControlsViewModelInstance = windowControlsViewModelInstance ?? throw new ArgumentNullException(nameof(windowControlsViewModelInstance));
            this.downloadHelperService = downloadHelperService ?? throw new ArgumentNullException(nameof(downloadHelperService));
            this.tabBarViewModel = tabBarViewModel ?? throw new ArgumentNullException(nameof(tabBarViewModel));
        }

        /// <summary>
        /// Gets the page loaded command.
        /// </summary>
        public ICommand PageLoadedCommand
        {
            get
            {
                // A new command object is built on every read, so a binding that reads the
                // property twice gets two separate commands.
                return new RelayCommands((parameter) => OnPageLoad(), null);
            }
        }
        /// <summary>
        /// Gets the window close command.
        /// </summary>
        public ICommand WindowCloseCommand
        {
            get
            {
                return new RelayCommands((parameter) => OnWindowClose(parameter), null);
            }
        }

        /// <summary>
        /// Gets or sets the boolean value for checking configuration is changed or not.
        /// </summary>
        public bool IsConfigurationChanged { get; set; }

        /// <summary>
        /// Gets or sets the title text.
        /// </summary>
        public string Title
        {
            get
            {
                // While IsConfigurationChanged is set, the changed-settings resource keys win and
                // whatever the Title setter stored is ignored.
                return IsConfigurationChanged ? GetLocalizedString("PayloadSettingsChangedTitle") :
                    GetLocalizedString(titleText);
            }
            set
            {
                // The stored value is a resource key, not display text, and it is only looked up
                // when the getter runs.
                if (value == titleText)
                {
                    return;
                }
                titleText = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Gets or sets the description text.
        /// </summary>
        public string Message
        {
            get
            {
                // Like Title, this ignores descText while IsConfigurationChanged is true.
                return IsConfigurationChanged ? GetLocalizedString("PayloadSettingsChangedDescription") :
                    GetLocalizedString(descText);
            }
            set
            {
                if (value == descText)
                {
                    return;
                }
                // Setting the key raises a change notice, but toggling IsConfigurationChanged
                // later does not refresh Title or Message on its own.
                descText = value;
                OnPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Gets or sets the WindowControlsViewModelInstance value.
        /// </summary>
        public IWindowControlsViewModel WindowControlsViewModelInstance
        {
            get { return windowControlsViewModelInstance; }
            set
            {
                if (object.Equals(value, windowControlsViewModelInstance))
                {
                    return;
                }

                windowControlsViewModelInstance = value;
                OnPropertyChanged("WindowControlsViewModelInstance");
            }
        }

        /// <summary>
        /// This method will called on page load; when the configuration changed, it cancels all downloads and closes all tabs.
        /// </summary>
        private void OnPageLoad()
        {
            // This only acts when the screen was opened because the configuration changed. On the
            // plain "no configuration" path, downloads and tabs are left alone.
            if (IsConfigurationChanged)
            {
                // Downloads are cancelled before the tabs close, and each cancel carries the
                // localized server-configuration reason.
                downloadHelperService.CancelAllDownloads(GetLocalizedString(ServerConfigurationReasonText));
                tabBarViewModel.CloseAllTabs();
            }
        }

        /// <summary>
        /// stop the execution and close the surf application.
        /// </summary>
        /// <param name="parameter">The command parameter.</param>
        private void OnWindowClose(object parameter)
        {
            // This ends the whole application, not just this window.
            Application.Current.Shutdown();
        }
    }
}
