/*
 * Turns a connection classification into the title, explanatory text and icon path that a
 * connection info panel binds to. The caller supplies the resource dictionary that holds the text,
 * and setting ConnectionType looks up a matching pair of strings there and picks an icon. Unlike
 * the dialog model, these setters notify on every assignment, even when the value is unchanged.
 */
using System;
using System.Windows;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public sealed class ConnectionInfoViewModel : ViewModelBase
    {
        #region Local variables
        private readonly ResourceDictionary resourceDictionary = null;
        private string title = string.Empty;
        private string text = string.Empty;
        /// <summary>
        /// This icon path stays in effect until ConnectionType is set to NotSecure, Secure or Info.
        /// </summary>
        private string connectionIcon = "/Assets/Web_White_Icon.png";
        private ConnectionInfoType connectionType;
        #endregion

        #region Constructor
        public ConnectionInfoViewModel(ResourceDictionary resourceDictionary)
        {
            // A null dictionary fails here at construction, rather than later when ConnectionType
            // first reads from it.
            this.resourceDictionary = resourceDictionary ?? throw new ArgumentNullException(nameof(resourceDictionary));
        }
        #endregion

        #region Properties

        public string TitleText
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                OnPropertyChanged(nameof(TitleText));
            }
        }

        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        public string ConnectionIcon
        {
            get
            {
                return connectionIcon;
            }
            set
            {
                connectionIcon = value;
                OnPropertyChanged(nameof(ConnectionIcon));
            }
        }

        public ConnectionInfoType ConnectionType
        {
            get
            {
                return connectionType;
            }

            // Any enum value other than the three handled below leaves Text, TitleText and
            // ConnectionIcon as they were. The value is still stored, and the notifications at the
            // end still fire.
            set
            {
                connectionType = value;

                if (connectionType == ConnectionInfoType.NotSecure)
                {
                    // The lookup result is cast to string, so a key that holds a non-string
                    // resource throws InvalidCastException from this setter.
                    Text = (string)resourceDictionary["InSecureText"];
                    TitleText = (string)resourceDictionary["InSecureTitle"];
                    ConnectionIcon = "/Assets/InSecureIcon.png";
                }
                else if (connectionType == ConnectionInfoType.Secure)
                {
                    Text = (string)resourceDictionary["SecureText"];
                    TitleText = (string)resourceDictionary["SecureTitle"];
                    ConnectionIcon = "/Assets/LockButton.png";
                }
                else if (connectionType == ConnectionInfoType.Info)
                {
                    Text = (string)resourceDictionary["InfoText"];
                    TitleText = (string)resourceDictionary["InfoTitle"];
                    ConnectionIcon = "/Assets/InfoIcon.png";
                }

                // In a matched branch these repeat the notifications the three setters already
                // raised. When no branch matches, they are the only notifications sent.
                OnPropertyChanged(nameof(Text));
                OnPropertyChanged(nameof(TitleText));
                OnPropertyChanged(nameof(ConnectionIcon));
            }
        }
        #endregion
    }
}
