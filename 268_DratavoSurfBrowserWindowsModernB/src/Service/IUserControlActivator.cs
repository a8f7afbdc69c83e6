using System;
using System.Windows.Controls;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service
{
    /// <summary>
    /// Defines a contract for creating instances of user controls.
    /// </summary>
    /// <remarks>
    /// Implementations of this interface will be responsible for instantiating user controls
    /// based on the specified type, facilitating dynamic creation and separation of concerns.
    /// </remarks>
    public interface IUserControlActivator
    {
        /// <summary>
        /// Creates an instance of the specified user control type.
        /// </summary>
        /// <param name="type">The type of the user control to create.</param>
        /// <returns>An instance of the specified user control.</returns>
        UserControl CreateInstance(Type type);
    }
}
