using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Commands;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// Represents each URL item in History view
    /// </summary>
    public class HistoryPageUrlItemViewModel : ViewModelBase
    {
        #region Commands
        ///<Summary>
        /// Gets the open URL command.
        /// </Summary>
        public ICommand OpenUrlCommand
        {
            get
            {
                // Each read creates a new command instance; the command has no can-execute
                // predicate, so it is always enabled.
                return new RelayCommands(OnOpenUrlCommand, null);
            }
        }
        
        ///<Summary>
        /// Gets the open URL in new tab command.
        /// </Summary>
        public ICommand OpenUrlInNewTabCommand
        {
            get
            {
                return new RelayCommands(OnOpenUrlInNewTabCommand, null);
            }
        }

        ///<Summary>
        /// Gets the copy URL command.
        /// </Summary>
        public ICommand CopyUrlCommand
        {
            get
            {
                return new RelayCommands(OnCopyUrlCommand, null);
            }
        }

        ///<Summary>
        /// Gets the delete item command.
        /// </Summary>
        public ICommand DeleteItemCommand
        {
            get
            {
                return new RelayCommands(OnDeleteItemCommand, null);
            }
        }

        ///<Summary>
        /// Gets the open item three-dot menu command.
        /// </Summary>
        public ICommand OpenItemThreeDotMenuCommand
        {
            get
            {
                return new RelayCommands(OnOpenItemThreeDotMenuCommand, null);
            }
        }

        ///<Summary>
        /// Gets the open close item three-dot menu command.
        /// </Summary>
        public ICommand CloseItemThreeDotMenuCommand
        {
            get
            {
                return new RelayCommands(OnCloseItemThreeDotMenuCommand, null);
            }
        }
        #endregion

        #region Public Properties
        ///<Summary>
        /// Gets or sets a value indicating whether the three-dot menu for an History item is open.
        /// </Summary>
        public bool IsItemThreeDotMenuOpen
        {
            get
            {
                return m_isItemThreeDotMenuOpen;
            }
            set
            {
                // Skipping equal values avoids a needless change notification when a command sets
                // the menu to closed again.
                if (value == m_isItemThreeDotMenuOpen)
                {
                    return;
                }
                m_isItemThreeDotMenuOpen = value;
                OnPropertyChanged("IsItemThreeDotMenuOpen");
            }
        }

        ///<Summary>
        /// Gets or sets the Id of URL
        /// </Summary>
        public int Id
        {
            get
            {
                return m_id;
            }
            set
            {
                if (value == m_id)
                {
                    return;
                }
                m_id = value;
                OnPropertyChanged("Id");
            }
        }

        ///<Summary>
        /// Gets or sets the Title of URL
        /// </Summary>
        public string Title
        {
            get
            {
                return m_title;
            }
            set
            {
                if (value == m_title)
                {
                    return;
                }
                m_title = value;
                OnPropertyChanged("Title");
            }
        }

        ///<Summary>
        /// Gets or sets the URL of page
        /// </Summary>
        public string Url
        {
            get
            {
                return m_url;
            }
            set
            {
                if (value == m_url)
                {
                    return;
                }

                m_url = value;
                OnPropertyChanged("Url");
            }
        }

        ///<Summary>
        /// Gets or sets the timestamp of URL
        /// </Summary>
        public DateTime Timestamp
        {
            get
            {
                return m_timestamp;
            }
            set
            {
                if (value.Equals(m_timestamp))
                {
                    return;
                }
                m_timestamp = value;
                OnPropertyChanged("Timestamp");
            }
        }

        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        public byte[] CachedImageData { get; set; } = new byte[0];
        #endregion

        #region Private Members
        private const string ThreeDotButtonStyle = "ThreeDotButtonStyle";
        private string m_title = string.Empty;
        private string m_url = string.Empty;
        private int m_id;
        private DateTime m_timestamp;
        private bool m_isItemThreeDotMenuOpen;
        private Style m_originalOpenedButtonStyle;
        #endregion

        #region EventHandler
        ///<Summary>
        /// Represents the method that handles the Open URL
        /// </Summary>
        private void OnOpenUrlCommand(object data)
        {
            // Every menu action closes the menu first, so it closes even when the parameter is
            // missing or invalid.
            IsItemThreeDotMenuOpen = false;
            if (data == null)
            {
                return;
            }
            // A non-string parameter becomes null here and is still passed on as the address.
            var url = data as string;
            EventRaiser.Raise(EventAggregator.Instance.NavigateUrlEventHandler, this, url);
        }

        ///<Summary>
        /// Represents the method that handles the Open URL in new tab
        /// </Summary>
        private void OnOpenUrlInNewTabCommand(object data)
        {
            IsItemThreeDotMenuOpen = false;
            if (data == null)
            {
                return;
            }
            var url = data as string;
            // The raw parameter is the event sender, and no owning view model is supplied for the
            // new tab.
            EventAggregator.Instance.PublishCreateNewTabCommand(data, new CreateTabEventArgs(url, null));
        }

        ///<Summary>
        /// Represents the method that handles the Copy URl
        /// </Summary>
        private void OnCopyUrlCommand(object data)
        {
            IsItemThreeDotMenuOpen = false;
            if (data == null)
            {
                return;
            }
            // A non-string parameter gives a null text to the clipboard call.
            Clipboard.SetText(data as string);
        }

        ///<Summary>
        /// Represents the method that handles the Delete item
        /// </Summary>
        private void OnDeleteItemCommand(object data)
        {
            IsItemThreeDotMenuOpen = false;
            // The id arrives as any object and is parsed from its string form, so both an int and
            // a numeric string work; anything else is ignored.
            if (data == null || !int.TryParse(data.ToString(), out var urlId))
            {
                return;
            }
            // The handler is read once into a local so the null check and the raise use the same
            // delegate.
            var handler = EventAggregator.Instance.HistoryDeleteItemTrigger;
            if (handler == null)
            {
                return;
            }
            EventRaiser.Raise(handler, this, urlId);
        }

        ///<Summary>
        /// Represents the method that handles the Open Item Three Dot menu
        /// </Summary>
        private void OnOpenItemThreeDotMenuCommand(object data)
        {
            // The style is swapped before the toggle, so a second click while open saves the
            // already swapped style as the original.
            SetThreeDotButtonStyle(data);
            // Toggles rather than opens, so the same command both opens and closes the menu.
            IsItemThreeDotMenuOpen = !IsItemThreeDotMenuOpen;
        }

        ///<Summary>
        /// Represents the method that handles the Close Item Three Dot menu
        /// </Summary>
        private void OnCloseItemThreeDotMenuCommand(object data)
        {
            IsItemThreeDotMenuOpen = false;
            if (data is Button threeDotButton)
            {
                // Restores the style saved when the menu opened; if it never opened, this sets the
                // button style to null.
                threeDotButton.Style = m_originalOpenedButtonStyle;
            }
        }
        #endregion

        #region Private Method
        /// <summary>
        /// Sets the button style for an open three dot button.
        /// </summary>
        private void SetThreeDotButtonStyle(object data)
        {
            if (data is Button threeDotButton)
            {
                // The saved style is per item, so each history row keeps the original style of its
                // own button.
                m_originalOpenedButtonStyle = threeDotButton.Style;
                // The resource is looked up by key at application level each time; if it is not a
                // Style, the button gets a null style.
                var style = Application.Current.FindResource(ThreeDotButtonStyle) as Style;
                threeDotButton.Style = style;
            }
        }
        #endregion
    }
}
