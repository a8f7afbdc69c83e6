using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dratavo.SurfBrowser.WindowsModern.BrowserApp.Utilities;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp
{
    /// <summary>
    /// Represents the main window of the Browser application.
    /// </summary>
    public partial class MainWindow
    {
        private const double HorizontalOffset = 30.0;

        private const double VerticalOffset = 62.0;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the event where the outer border of the window is loaded.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Details of the event</param>
        [Obfuscation(Exclude = true)]
        private void WindowOuterBorder_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The border starts with no margin until the first size change applies the maximised
            // rule.
            WindowOuterBorder.Margin = new Thickness(0);
        }

        /// <summary>
        /// Handles the event where the window size has changed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Details of the event.</param>
        [Obfuscation(Exclude = true)]
        private void WindowOuterBorder_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The XAML wires this handler to both the window and its border, so one resize can
            // publish more than once. The width is always the window's ActualWidth, whichever sent
            // it.
            WindowOuterBorder.Margin = WindowState == WindowState.Maximized ? new Thickness(5) : new Thickness(0);

            var windowWidthChange = new WindowWidthChangedEventArgs(ActualWidth);
            EventAggregator.Instance.PublishWindowWidthChanged(this, windowWidthChange);
        }

        /// <summary>
        /// WPF calls this placement callback for the notification popup. The single placement it
        /// returns leaves no fallback position, and the offset argument is ignored.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private CustomPopupPlacement[] GetNotificationPopupPlacement(Size popupSize, Size browserWindowSize, Point offset)
        {
            // The popup's right edge sits HorizontalOffset in from the window's right edge. For
            // example, a 1280-wide window and a 300-wide popup give x = 1280 - 300 - 30 = 950, y =
            // 62.
            var placement = new CustomPopupPlacement(new Point(browserWindowSize.Width - popupSize.Width - HorizontalOffset, VerticalOffset), PopupPrimaryAxis.Horizontal);
            return new[] { placement };
        }
    }
}
