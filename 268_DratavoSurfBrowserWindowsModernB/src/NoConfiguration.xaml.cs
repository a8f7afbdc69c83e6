using System.ComponentModel;
using System.Reflection;
using System.Windows;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp
{
    /// <summary>
    /// Interaction logic for NoConfiguration.xaml.
    /// </summary>
    public partial class NoConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="NoConfiguration"/> class.
        /// </summary>
        public NoConfiguration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the event where the size of the window has changed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Details of the event.</param>
        [Obfuscation(Exclude = true)]
        private void FrameworkElement_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The 5-unit margin applies only while maximised and resets to 0 in any other state.
            NoConfWindowOuterBorder.Margin = WindowState == WindowState.Maximized ? new Thickness(5) : new Thickness(0);
        }

        /// <summary>
        /// Handles the event where the window is closing.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Details of the event.</param>
        [Obfuscation(Exclude = true)]
        private void NoConfiguration_OnClosing(object sender, CancelEventArgs e)
        {
            // Closing this window ends the whole application, whatever other windows are open. The
            // close is never cancelled here.
            Application.Current.Shutdown();
        }
    }
}
