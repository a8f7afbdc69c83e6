using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service
{
    /// <summary>
    /// Factory for creating instances of TabItemViewModel.
    /// </summary>
    /// <remarks>
    /// This interface defines a method for creating new instances of TabItemViewModel,
    /// encapsulating the instantiation logic and allowing for better abstraction of dependencies.
    /// </remarks>
    public interface ITabItemViewModelFactory
    {
        /// <summary>
        /// Creates a new instance of TabItemViewModel.
        /// </summary>
        /// <returns>A new instance of TabItemViewModel.</returns>
        TabItemViewModel Create();
    }
}
