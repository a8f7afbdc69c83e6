namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities
{
    using System.Windows;

    /// <summary>
    /// Maximized and full screen state of the main window (which has no system frame).
    /// </summary>
    public static class WindowStateManager
    {
        /// <summary>
        /// True while the main window (not the splash or a dialog window) is shown.
        /// </summary>
        public static bool IsMainWindow { get; set; }

        /// <summary>
        /// Full screen is allowed (user setting or kiosk mode).
        /// </summary>
        public static bool IsFullScreenEnabled { get; set; }

        public static bool IsFull { get; set; }

        public static bool IsMax { get; set; }

        /// <summary>
        /// Toggles between maximized (within the work area, taskbar visible) and normal.
        /// </summary>
        public static void DoMaximize(Window window)
        {
            if (window == null)
            {
                return;
            }

            IsFull = false;
            window.Topmost = false;
            IsMax = !IsMax;
            window.WindowState = IsMax ? WindowState.Maximized : WindowState.Normal;
        }

        /// <summary>
        /// Covers the whole screen, taskbar included.
        /// </summary>
        public static void DoFullscreen(Window window)
        {
            if (window == null)
            {
                return;
            }

            IsFull = true;
            IsMax = false;
            window.WindowState = WindowState.Normal;
            window.WindowState = WindowState.Maximized;
        }
    }
}
