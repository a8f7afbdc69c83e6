namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System;

    using Dratavo.SurfBrowser.WindowsModern.BrowserApp.ViewModels;

    /// <summary>
    /// The Close Tab Event Args.
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class CloseTabEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CloseTabEventArgs" /> class.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="isSkipBrowserClose">if set to <c>true</c> [is skip browser close].</param>
        /// <param name="isManualClose">if set to <c>true</c> [is manual close].</param>
        public CloseTabEventArgs(ViewModelBase element, bool isSkipBrowserClose = false, bool isManualClose = true)
        {
            // Defaults describe a user-initiated close that also closes the browser; pass
            // isManualClose false for programmatic closes.
            this.Element = element;
            this.IsSkipBrowserClose = isSkipBrowserClose;
            this.IsManualClose = isManualClose;
        }

        /// <summary>
        /// Gets the element.
        /// </summary>
        /// <value>
        /// The element.
        /// </value>
        public ViewModelBase Element { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is manual close.
        /// </summary>
        /// <value><c>true</c> if this instance is manual close; otherwise, <c>false</c>.</value>
        public bool IsManualClose { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is skip browser close.
        /// </summary>
        /// <value><c>true</c> if this instance is skip browser close; otherwise, <c>false</c>.</value>
        public bool IsSkipBrowserClose { get; private set; }
    }
}
