using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// Defines the behavior of the AlertViewModel.
    /// </summary>
    public interface IAlertViewModel : IViewModelBase
    {
        /// <summary>
        /// Gets or sets the title of the alert.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Gets or sets the description of the alert.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// gets or sets the isMainWindowActive value.
        /// </summary>
        bool IsMainWindowActive { get; set; }

        /// <summary>
        /// Displays an alert of with titleKey and description key.
        /// </summary>
        void DisplayAlert(string titleKey, string descriptionKey, AlertType alertType = AlertType.Warning);

        /// <summary>
        /// Displays an alert stating that the downloaded is disabled.
        /// </summary>
        void DisplayDownloadDisabledAlert();
        /// <summary>
        /// Displays an alert stating that the Permission Denied.
        /// </summary>
        void DisplayPermissionDeniedAlert();
        /// <summary>
        /// Displays an alert stating that the File type not allowed.
        /// </summary>
        void DisplayFileNotAllowedAlert();
        /// <summary>
        /// Displays an alert stating existing page with invalid ssl certificate.
        /// </summary>
        void DisplayInvalidSslAlert();
        /// <summary>
        /// Displays an alert stating that the payload settings have changed.
        /// </summary>
        void DisplayPayloadSettingsChangedAlert(); 
        /// <summary>
        /// Displays a message stating that the existing page stays open.
        /// </summary>
        void DisplayStayOnExistingPageMessage();
    }
}
