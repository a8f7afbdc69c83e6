namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// Close Window Command EventArgs
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class CloseWindowCommandEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the close command.
        /// </summary>
        /// <value>
        /// The close command.
        /// </value>
        public ICommand CloseCommand { get; set; }
    }
}
