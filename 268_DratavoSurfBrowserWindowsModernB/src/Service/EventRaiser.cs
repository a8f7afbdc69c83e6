using System;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Service
{
    /// <summary>
    /// Extension methods that simplify raising events.
    /// </summary>
    public static class EventRaiser
    {
        /// <summary>
        /// Raise an event on given event handler. This method can be used if eventhandler have no event arguments.
        /// </summary>
        /// <param name="handler">The event.</param>
        /// <param name="sender">The instance of object that is using event.</param>
        public static void Raise(this EventHandler handler, object sender)
        {
            // Null-safe, so raising an event without subscribers is a no-op.
            handler?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Raise an event on given event handler. This method can be used if eventhandler is using event arguments.
        /// </summary>
        /// <typeparam name="T">Generic type.</typeparam>
        /// <param name="handler">The event.</param>
        /// <param name="sender">The instance of object that is using event.</param>
        /// <param name="value">Actual value of generic type.</param>
        public static void Raise<T>(this EventHandler<Models.EventArgs<T>> handler, object sender, T value)
        {
            // Wraps the raw value in a new Models.EventArgs<T> for each call.
            handler?.Invoke(sender, new Models.EventArgs<T>(value));
        }

        /// <summary>
        /// For handlers whose argument type already derives from EventArgs; the instance is passed
        /// through unchanged.
        /// </summary>
        public static void Raise<T>(this EventHandler<T> handler, object sender, T value) where T : EventArgs
        {
            handler?.Invoke(sender, value);
        }

        /// <summary>
        /// Takes a ready-built EventArgs&lt;T&gt;, so the caller's instance reaches subscribers
        /// without rewrapping.
        /// </summary>
        public static void Raise<T>(this EventHandler<Models.EventArgs<T>> handler, object sender, EventArgs<T> value)
        {
            handler?.Invoke(sender, value);
        }
    }
}
