using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service
{
    /// <summary>
    /// Provides navigation capabilities by mapping ViewModels to corresponding UserControls 
    /// and instantiating the view using the configured activator.
    /// </summary>
    internal sealed class NavigationService : INavigationService
    {
        /// <summary>
        /// Store responsible for maintaining the current navigation state.
        /// </summary>
        private readonly INavigationStore _navigationStore;

        /// <summary>
        /// Activator responsible for creating view (UserControl) instances.
        /// </summary>
        private readonly IUserControlActivator _userControlActivator;

        /// <summary>
        /// Maps ViewModel types to their corresponding view (UserControl) types.
        /// </summary>
        private readonly Dictionary<Type, Type> _viewModelViewMap = new Dictionary<Type, Type>();

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationService"/> class.
        /// </summary>
        /// <param name="navigationStore">The navigation store.</param>
        /// <param name="userControlActivator">The user control activator.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when either <paramref name="navigationStore"/> or <paramref name="userControlActivator"/> is null.
        /// </exception>
        public NavigationService(INavigationStore navigationStore, IUserControlActivator userControlActivator)
        {
            // Both collaborators are required; null fails at construction.
            _navigationStore = navigationStore ?? throw new ArgumentNullException(nameof(navigationStore));
            _userControlActivator = userControlActivator ?? throw new ArgumentNullException(nameof(userControlActivator));
        }

        /// <summary>
        /// Registers a mapping between a ViewModel type and a view (UserControl) type.
        /// </summary>
        /// <typeparam name="TViewModel">The ViewModel type.</typeparam>
        /// <typeparam name="TView">The view type implementing <see cref="UserControl"/>.</typeparam>
        public void Register<TViewModel, TView>()
            where TViewModel : IViewModelBase
        {
            // Registering the same view model type again replaces the earlier view type. The last
            // registration wins.
            _viewModelViewMap[typeof(TViewModel)] = typeof(TView);
        }

        /// <summary>
        /// Navigates to the view associated with the specified ViewModel type.
        /// </summary>
        /// <typeparam name="TViewModel">The ViewModel type to navigate to.</typeparam>
        /// <param name="viewModelBase">The ViewModel instance to be used as the DataContext for the view.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown when <paramref name="viewModelBase"/> is null.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Thrown when no view is registered for the specified ViewModel type
        /// or when view instantiation fails.
        /// </exception>
        public void NavigateTo<TViewModel>(IViewModelBase viewModelBase)
            where TViewModel : IViewModelBase
        {
            // This is checked first, so a null view model fails even when no view is registered
            // for TViewModel.
            if (viewModelBase == null)
            {
                throw new ArgumentNullException(nameof(viewModelBase));
            }

            // The lookup is by the generic argument, not by the runtime type of viewModelBase. The
            // mapping must be registered under exactly the type used at the call site, such as the
            // interface for history.
            if (_viewModelViewMap.TryGetValue(typeof(TViewModel), out var viewType))
            {
                // A new view instance is created on every navigation. The view is not cached or
                // reused.
                var view = _userControlActivator.CreateInstance(viewType);
                if (view != null)
                {
                    // The view model is set as DataContext before the store changes, so
                    // subscribers to the store event never see a view without its data.
                    view.DataContext = viewModelBase;
                    // The store receives the view model only; the created view instance is not
                    // passed on.
                    _navigationStore.NavigateTo(viewModelBase);
                }
                else
                {
                    // The activator returns null when the registered type is not a UserControl.
                    // This surfaces as this exception rather than a null reference later.
                    throw new InvalidOperationException($"View for {typeof(TViewModel)} not found.");
                }
            }
            else
            {
                throw new InvalidOperationException($"View model mapping not found for {typeof(TViewModel)}.");
            }
        }
    }
}
