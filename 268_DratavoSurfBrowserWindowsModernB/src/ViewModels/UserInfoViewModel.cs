using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// The popup with the name of the signed-in user.
    /// </summary>
    public class UserInfoViewModel : ViewModelBase, IUserInfoViewModel
    {
        private string _displayedName = string.Empty;
        private bool _isUserInfoVisible;

        public string DisplayedName
        {
            get => _displayedName;
            set
            {
                _displayedName = value;
                OnPropertyChanged();
            }
        }

        public bool IsUserInfoVisible
        {
            get => _isUserInfoVisible;
            set
            {
                // Only a change from shown to hidden raises the flag; nothing in this class clears
                // it.
                if (_isUserInfoVisible && !value)
                {
                    IsUserInfoJustClosed = true;
                }

                _isUserInfoVisible = value;
                OnPropertyChanged();
            }
        }

        public bool IsUserInfoJustClosed { get; set; }

        /// <summary>
        /// A new command instance is created on every read.
        /// </summary>
        public ICommand OnCloseCommand => new RelayCommands(_ => IsUserInfoVisible = false);
    }
}
