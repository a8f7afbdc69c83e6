using System;
using System.Windows;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels
{
    /// <summary>
    /// ViewModel for the application homescreen.
    /// Holds the app catalog viewmodel used by the main window.
    /// </summary>
    public class HomeScreenViewModel : ViewModelBase
    {
        #region  Private Variables
        /// <summary>
        /// Set from the constructor, which never accepts null, but the setter below can still
        /// replace it with null.
        /// </summary>
        private IAppCatalogViewModel? _appCatalogueViewModelInstance;
        #endregion
        public HomeScreenViewModel(IAppCatalogViewModel appCatalogViewModel)
        {
            _appCatalogueViewModelInstance = appCatalogViewModel ?? throw new ArgumentNullException(nameof(appCatalogViewModel));
        }
        #region Public Properties

        /// <summary>
        /// Gets or sets the app catalog view-model used on the homescreen.
        /// </summary>
        public IAppCatalogViewModel? AppCatalogueViewModelInstance
        {
            get => _appCatalogueViewModelInstance;
            set
            {
                // The change is raised even when the same instance is assigned again.
                _appCatalogueViewModelInstance = value;
                OnPropertyChanged(nameof(AppCatalogueViewModelInstance));
            }
        }
        #endregion
    }
}
