using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using Dratavo.SurfBrowser.WindowsModern.Model;
using System;
using System.Windows;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// The main window: shows the login screen first when the payload asks for sign-in, else (and
    /// after sign-in) the browsing screen; switches back to the login screen on logout.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase, IMainWindowViewModel
    {
        private readonly ISurfPayloadHelperService _surfPayloadHelperService;
        private readonly IUserInfoViewModel _userInfoViewModel;
        private Window _window;

        public MainWindowViewModel(IAlertViewModel alertViewModel, IWindowControlsViewModel windowControlsViewModel, IMainScreenViewModel mainScreenViewModel, ILoginScreenViewModel loginScreenViewModel, ISurfPayloadHelperService surfPayloadHelperService, IUserInfoViewModel userInfoViewModel)
        {
            AlertViewModel = alertViewModel ?? throw new ArgumentNullException(nameof(alertViewModel));
            WindowControlsViewModelInstance = windowControlsViewModel ?? throw new ArgumentNullException(nameof(windowControlsViewModel));
            MainScreenViewModel = mainScreenViewModel ?? throw new ArgumentNullException(nameof(mainScreenViewModel));
            LoginScreenViewModel = loginScreenViewModel ?? throw new ArgumentNullException(nameof(loginScreenViewModel));
            _surfPayloadHelperService = surfPayloadHelperService ?? throw new ArgumentNullException(nameof(surfPayloadHelperService));
            _userInfoViewModel = userInfoViewModel ?? throw new ArgumentNullException(nameof(userInfoViewModel));
            // Subscribed for the whole life of this object; nothing here unsubscribes these
            // handlers.
            LoginScreenViewModel.ResponseHandler += OnUserSignedIn;
            EventAggregator.Instance.ScreenChanged += OnScreenChanged;
            // _window stays null until LoadMainWindowCommand has run, so a close event before that
            // does nothing.
            EventAggregator.Instance.CloseMainWindowEvent += (sender, e) => _window?.Close();
        }

        public IAlertViewModel AlertViewModel { get; set; }

        public IWindowControlsViewModel WindowControlsViewModelInstance { get; set; }

        public IMainScreenViewModel MainScreenViewModel { get; set; }

        public ILoginScreenViewModel LoginScreenViewModel { get; set; }

        /// <summary>
        /// The parameter is an element of the window.
        /// </summary>
        public ICommand LoadMainWindowCommand => new RelayCommands(element =>
        {
            // The parameter may be the window itself or any element inside it. Anything else
            // leaves _window null, and then closing and the maximize state do nothing.
            _window = element as Window ?? (element is DependencyObject dependencyObject ? Window.GetWindow(dependencyObject) : null);
            WindowStateManager.IsMainWindow = true;
            AlertViewModel.IsMainWindowActive = true;
            // The main screen is closed before the login screen opens, so only one of them is
            // visible.
            if (_surfPayloadHelperService.IsLoginEnabled())
            {
                MainScreenViewModel.CloseMainScreen();
                LoginScreenViewModel.OpenLoginScreen();
            }
            else
            {
                MainScreenViewModel.OpenMainScreen();
            }
        });

        /// <summary>
        /// The same command as the main screen's, so closing the window closes every tab first.
        /// </summary>
        public ICommand CloseWindowRequestCommand => MainScreenViewModel.CloseWindowRequestCommand;

        public ICommand WindowStateChangedCommand => new RelayCommands(_ =>
        {
            // Any state other than Maximized, including having no window, shows as not maximized.
            WindowControlsViewModelInstance.IsMaximized = _window?.WindowState == WindowState.Maximized;
        });

        private void OnUserSignedIn(object sender, EventArgs<DeviceUserPerson> e)
        {
            // The name is shown, or the email when the name is blank.
            _userInfoViewModel.DisplayedName = string.IsNullOrWhiteSpace(e.Value.Name) ? e.Value.Email : e.Value.Name;
            LoginScreenViewModel.CloseLoginScreen();
            MainScreenViewModel.OpenMainScreen();
        }

        private void OnScreenChanged(object sender, EventArgs<ScreenType> e)
        {
            switch (e.Value)
            {
                // Switching to the login screen is a logout: login data and cookies are cleared,
                // not just the screen shown. ScreenType values not listed are ignored.
                case ScreenType.LoginScreen:
                    MainScreenViewModel.CloseMainScreen();
                    LoginScreenViewModel.InitiateLogout();
                    break;
                case ScreenType.MainScreen:
                    LoginScreenViewModel.CloseLoginScreen();
                    MainScreenViewModel.OpenMainScreen();
                    break;
            }
        }
    }
}
