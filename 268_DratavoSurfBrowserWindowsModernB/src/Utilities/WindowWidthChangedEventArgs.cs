namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System;

    /// <summary>
    /// The new width of the main window, for the tab bar to fit its tabs.
    /// </summary>
    public class WindowWidthChangedEventArgs : EventArgs
    {
        public WindowWidthChangedEventArgs(double windowWidth)
        {
            this.WindowWidth = windowWidth;
        }

        public double WindowWidth { get; }
    }
}
