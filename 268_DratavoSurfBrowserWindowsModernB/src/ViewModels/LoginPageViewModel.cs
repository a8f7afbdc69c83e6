/*
 * Exposes the login page's bindable state: a visibility flag, a version label built from a
 * localized prefix and the running assembly's version, and a command whose click raises
 * LoginInitiated so a subscriber can start login.
 */
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using EventArgs = System.EventArgs;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public class LoginPageViewModel : ViewModelBase, ILoginPageViewModel
    {
        #region Public Properties
        /// <summary>
        /// Because + binds tighter than ??, the fallback applies to the whole concatenated string,
        /// so a missing version leaves just the prefix and a trailing space.
        /// </summary>
        public String ApplicationBuildVersion => GetLocalizedString("VersionText")+" "+ Assembly.GetExecutingAssembly().GetName().Version?.ToString()??string.Empty;
        public EventHandler<System.EventArgs> LoginInitiated { get; set; }
        public ICommand InitiateLoginCommand => new RelayCommands(InitiateLoginClick);
        #endregion
        #region Private Variables
        private bool _isLoginPageVisible;
        #endregion

        #region UI Properties 

        /// <summary>
        /// Sets IsLoginVisible value to true to send it for display
        /// </summary>
        public bool IsLoginPageVisible
        {
            get => _isLoginPageVisible;
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                _isLoginPageVisible = value;
                OnPropertyChanged(nameof(IsLoginPageVisible));
            }
        }

        #endregion
        /// <summary>
        /// This method initiates the Login Process for application.
        /// </summary>
        /// <param name="parameter"></param>
        private void  InitiateLoginClick(object parameter)
        {
            // Reads the delegate into a local once; with no subscribers the null-conditional call
            // does nothing.
            var handler = LoginInitiated;
            handler?.Raise(this, EventArgs.Empty);
        }
    }
}
