using System;

using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service
{
    /// <summary>
    /// Maintains the current navigation state in the application.
    /// </summary>
    internal sealed class NavigationStore : INavigationStore
    {
        /// <summary>
        /// The view model associated with the currently active view.
        /// </summary>
        private IViewModelBase _currentViewModel;

        /// <summary>
        /// Event raised when the current view model changes.
        /// </summary>
        public event Action CurrentViewModelChanged;

        /// <summary>
        /// Gets or sets the view model currently associated with the active view.
        /// </summary>
        public IViewModelBase CurrentViewModel
        {
            get { return _currentViewModel; }

            set
            {
                // The outgoing view model is disposed before being replaced, so the store owns the
                // lifetime of whatever becomes current. Callers must not keep using a view model
                // after navigating away from it.
                _currentViewModel?.Dispose();
                _currentViewModel = value;
                // The event fires on every assignment, including setting null or the same instance
                // again.
                this.OnCurrentViewModelChanged();
            }
        }

        /// <summary>
        /// Sets the current view model to the specified view model.
        /// </summary>
        /// <param name="viewModel">The view model to navigate to.</param>
        public void NavigateTo(IViewModelBase viewModel)
        {
            // This routes through the property so that disposal and the change event always apply.
            this.CurrentViewModel = viewModel;
        }

        /// <summary>
        /// Raises the <see cref="CurrentViewModelChanged"/> event.
        /// </summary>
        private void OnCurrentViewModelChanged()
        {
            // The handler list is read once and null-checked, so having no subscribers is not an
            // error.
            CurrentViewModelChanged?.Invoke();
        }
    }
}
