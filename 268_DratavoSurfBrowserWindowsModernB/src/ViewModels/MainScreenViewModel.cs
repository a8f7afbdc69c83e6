using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using System;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// The browsing screen: the tab bar, the navigation bar and the page of the current tab.
    /// </summary>
    public class MainScreenViewModel : ViewModelBase, IMainScreenViewModel
    {
        private bool _isVisible;

        public MainScreenViewModel(INavBarViewModel navBarViewModel, ITabBarViewModel tabBarViewModel, IWebViewModel webViewModel)
        {
            NavBarViewModelInstance = navBarViewModel ?? throw new ArgumentNullException(nameof(navBarViewModel));
            TabBarViewModelInstance = tabBarViewModel ?? throw new ArgumentNullException(nameof(tabBarViewModel));
            WebViewModelInstance = webViewModel ?? throw new ArgumentNullException(nameof(webViewModel));
        }

        public INavBarViewModel NavBarViewModelInstance { get; set; }

        public ITabBarViewModel TabBarViewModelInstance { get; }

        public IWebViewModel WebViewModelInstance { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Closing the window closes every tab first.
        /// </summary>
        public ICommand CloseWindowRequestCommand => new RelayCommands(sender =>
        {
            // The tabs are closed before the window-close event is published, so they close while
            // the window still exists. Each read of this property creates a new command.
            TabBarViewModelInstance.CloseAllTabs();
            EventAggregator.Instance.PublishCloseWindowCommand(sender, new CloseWindowCommandEventArgs());
        });

        /// <summary>
        /// Visibility only. MainWindowViewModel closes the login screen before opening this one.
        /// </summary>
        public void OpenMainScreen()
        {
            IsVisible = true;
        }

        public void CloseMainScreen()
        {
            IsVisible = false;
        }
    }
}
