using System;
using System.Windows.Controls;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service
{
    /// <summary>
    /// Provides functionality to create instances of UserControl dynamically.
    /// </summary>
    internal sealed class UserControlActivator : IUserControlActivator
    {
        /// <summary>
        /// Creates an instance of the specified UserControl type.
        /// </summary>
        /// <param name="type">The type of the UserControl to create.</param>
        /// <returns>An instance of the specified UserControl type, or null if the type is not a UserControl.</returns>
        public UserControl CreateInstance(Type type)
        {
            // The type needs a public parameterless constructor, or CreateInstance throws. A
            // created type that is not a UserControl yields null rather than an exception.
            return Activator.CreateInstance(type) as UserControl;
        }
    }
}
