/*
 * Shows alerts built from localization keys. Each Display method passes a title key and a
 * description key to DisplayAlert, which resolves both through GetLocalizedString and publishes
 * them as Title, Description and a fresh AlertModelInstance. Alerts default to the Warning type,
 * but the stay-on-existing-page message uses ToastMessageWithTitle instead. IsMainWindowActive is
 * a plain bindable flag with no logic here.
 */
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    public class AlertViewModel : ViewModelBase, IAlertViewModel
    {
        #region Private Members

        private const int AlertTimeoutDurationSeconds = 5000;
        /// <summary>
        /// These constants are resource keys, not display text; the shown string comes from
        /// GetLocalizedString.
        /// </summary>
        private const string DownloadDisabledTitle = "downloadDisabledTitle";
        private const string DownloadDisabledDescription = "downloadDisabledDescription";
        private const string FileTypeNotAllowedTitle = "fileTypeNotAllowedTitle";
        private const string FileTypeNotAllowedDescription = "fileTypeNotAllowedDescription";
        private const string PermissionDeniedTitle = "permissionDeniedTitle";
        private const string PermissionDeniedDescription = "permissionDeniedDescription";
        private const string InvalidSSLTitle = "InvalidSSLTitle";
        private const string InvalidSSLDescription = "InvalidSSLDescription";

        private string _title = string.Empty;
        private string _descripition = string.Empty;
        private bool _isMainWindowActive = true;
        private AlertModel _alertModel;

       
        #endregion

        #region Public Properties
        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Description
        {
            get => _descripition;
            set
            {
                _descripition = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public bool IsMainWindowActive
        {
            get => _isMainWindowActive;
            set
            {
                _isMainWindowActive = value;
                OnPropertyChanged(nameof(IsMainWindowActive));
            }
        }

        /// <summary>
        /// Replaced with a new AlertModel on every DisplayAlert call, so a binding on this property
        /// is notified even when the same alert is shown twice.
        /// </summary>
        public AlertModel AlertModelInstance
        {
            get => _alertModel;
            set
            {
                _alertModel = value;
                OnPropertyChanged(nameof(AlertModelInstance));
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Sets Description, then Title, then builds the model from the already-localized values,
        /// so the separate properties and the model carry the same text.
        /// </summary>
        public void DisplayAlert(string titleKey, string descriptionKey, AlertType alertType = AlertType.Warning)
        {
            Description = GetLocalizedString(descriptionKey);
            Title = GetLocalizedString(titleKey);
            AlertModelInstance = new AlertModel()
            {
                Description = Description,
                Title = Title,
                Type = alertType
            };
        }

        public void DisplayDownloadDisabledAlert()
        {
            DisplayAlert(DownloadDisabledTitle, DownloadDisabledDescription);
        }

        public void DisplayFileNotAllowedAlert()
        {
            DisplayAlert(FileTypeNotAllowedTitle, FileTypeNotAllowedDescription);
        }

        public void DisplayPermissionDeniedAlert()
        {
            DisplayAlert(PermissionDeniedTitle, PermissionDeniedDescription);
        }

        public void DisplayInvalidSslAlert()
        {
            DisplayAlert(InvalidSSLTitle, InvalidSSLDescription);
        }

        /// <summary>
        /// Keys for this alert and the next are passed inline rather than through constants.
        /// </summary>
        public void DisplayPayloadSettingsChangedAlert()
        {
            DisplayAlert("PayloadSettingsChangedTitle", "PayloadSettingsChangedDescription");
        }

        public void DisplayStayOnExistingPageMessage()
        {
            DisplayAlert("StayOnExistingPageTitle", "StayOnExistingPageMessage", AlertType.ToastMessageWithTitle);
        }
        #endregion
    }
}
