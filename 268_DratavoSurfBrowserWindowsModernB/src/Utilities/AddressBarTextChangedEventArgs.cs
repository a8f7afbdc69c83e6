namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System;

    /// <summary>
    /// The Address Bar Text Changed Event Args
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class AddressBarTextChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddressBarTextChangedEventArgs"/> class.
        /// </summary>
        /// <param name="addressBarText">The address bar text.</param>
        /// <param name="tabName">The tab name.</param>
        public AddressBarTextChangedEventArgs(string addressBarText, string tabName = null)
        {
            // Only the text is fixed at construction; the tab name stays settable so handlers can
            // fill it in afterwards.
            this.AddressBarText = addressBarText;
            this.TabName = tabName;
        }

        /// <summary>
        /// Gets the address bar text from the textbox.
        /// </summary>
        /// <value>The address bar text.</value>
        public string AddressBarText { get; }

        /// <summary>
        /// Gets or sets the name of the tab.
        /// </summary>
        /// <value>
        /// The name of the tab.
        /// </value>
        public string TabName { get; set; }
    }
}
