/*
 * Bindable model for one bookmark: each property raises a change notification, and
 * OpenEditBookMarkCommand forwards its command parameter through the OpenRequested event.
 */
using System;
using System.Windows.Input;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public class BookMarkItemViewModel : ViewModelBase
    {
        public event EventHandler OpenRequested;
        private int _bookMarkId;
        private string _bookMarkTitle;
        private string _bookMarkUrl = string.Empty;
        private int _bookMarkType;
        private string _bookMarkFavIcon;
        /// <summary>
        /// Nullable, so it carries three states; the view decides what each one means.
        /// </summary>
        private bool? _bookMarkIconToShow;
        private bool _isEditAllowed;
        /// <summary>
        /// Defaults to true until a caller sets it.
        /// </summary>
        private bool _bookMarkTypeCorporate = true;
        /// <summary>
        /// Starts as an empty array rather than null, so readers can check Length without a null
        /// test.
        /// </summary>
        public byte[] CachedImageData { get; set; } = new byte[0];
        /// <summary>
        /// Sets the strings to empty so bindings never see null at first, and each assignment
        /// raises its notification.
        /// </summary>
        public BookMarkItemViewModel()
        {
            BookMarkTitle = string.Empty;
            BookMarkUrl = string.Empty;
            BookMarkFavIcon = string.Empty;
            OpenEditBookMarkCommand = new RelayCommands(paramater =>
            {
                // The command parameter becomes the event sender, and the arguments wrap this item
                // with two flags; if nothing is subscribed, the command does nothing.
                OpenRequested?.Invoke(paramater, new CloseTabEventArgs(this, false, true));
            });
        }

        public int BookMarkId
        {
            get => _bookMarkId;
            set
            {
                _bookMarkId = value;
                OnPropertyChanged(nameof(BookMarkId));
            }
        }

        public string BookMarkTitle
        {
            get => _bookMarkTitle;
            set
            {
                _bookMarkTitle = value;
                OnPropertyChanged(nameof(BookMarkTitle));
            }
        }

        public string BookMarkUrl
        {
            get => _bookMarkUrl;
            set
            {
                _bookMarkUrl = value;
                OnPropertyChanged(nameof(BookMarkUrl));
            }
        }

        public int BookMarkType
        {
            get => _bookMarkType;
            set
            {
                _bookMarkType = value;
                OnPropertyChanged(nameof(BookMarkType));
            }
        }

        public string BookMarkFavIcon
        {
            get => _bookMarkFavIcon;
            set
            {
                _bookMarkFavIcon = value;
                OnPropertyChanged(nameof(BookMarkFavIcon));
            }
        }

        public bool? BookMarkIconToShow
        {
            get => _bookMarkIconToShow;
            set
            {
                _bookMarkIconToShow = value;
                OnPropertyChanged(nameof(BookMarkIconToShow));
            }
        }

        public bool IsEditAllowed
        {
            get => _isEditAllowed;
            set
            {
                // This is the only setter here that skips the notification when the value has not
                // changed; the others notify on every set.
                if (value == _isEditAllowed) return;
                _isEditAllowed = value;
                OnPropertyChanged(nameof(IsEditAllowed));
            }
        }

        public ICommand OpenEditBookMarkCommand { get; }

        public bool BookMarkTypeCorporate
        {
            get => _bookMarkTypeCorporate;
            set
            {
                _bookMarkTypeCorporate = value;
                OnPropertyChanged(nameof(BookMarkTypeCorporate));
            }
        }
    }
}
