/*
 * Wraps a single value of any type so events can pass it to handlers.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Models
{
    public sealed class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }
        /// <summary>
        /// Only the constructor sets this, so handlers can read the value but not replace it.
        /// </summary>
        public T Value { get; private set; }
    }
}
