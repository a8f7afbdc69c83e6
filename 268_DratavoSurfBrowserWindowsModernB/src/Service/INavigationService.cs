using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service
{
    /// <summary>
    /// Defines the contract for navigation services that facilitate view navigation and registration within the application.
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// Navigates to the specified view model represented by <typeparamref name="TViewModel"/>.
        /// </summary>
        /// <typeparam name="TViewModel">The type of the view model to navigate to. Must be a type that implements <see cref="IViewModelBase"/>.</typeparam>
        /// <param name="viewModelBase">The instance of the view model to navigate to.</param>
        /// <remarks>
        /// This method abstracts the underlying implementation of navigation and view retrieval, allowing the caller to specify only the view model type.
        /// </remarks>
        void NavigateTo<TViewModel>(IViewModelBase viewModelBase) where TViewModel : IViewModelBase;

        /// <summary>
        /// Registers the association between a view model and a view.
        /// This allows the navigation service to know which view to display for a given view model.
        /// </summary>
        /// <typeparam name="TViewModel">The type of the view model. Must be a type that implements <see cref="IViewModelBase"/>.</typeparam>
        /// <typeparam name="TView">The type of the view that will be associated with the specified view model.
        /// This allows for better decoupling between the view model and view implementations.</typeparam>
        void Register<TViewModel, TView>() where TViewModel : IViewModelBase;
    }
}
