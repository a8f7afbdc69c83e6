using System.Reflection;
using System.Windows;

namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp
{
    /// <summary>
    /// Represents the splash screen of the Browser application.
    /// </summary>
    public partial class SplashScreen
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SplashScreen"/> class.
        /// </summary>
        public SplashScreen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Method to set the margin of splash screen.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Details of the event.</param>
        [Obfuscation(Exclude = true)]
        private void SplashScreenWindowOuterBorder_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The margin is 5 only while maximised and 0 otherwise, the same rule the other
            // windows use.
            SplashScreenWindowOuterBorder.Margin = WindowState == WindowState.Maximized ? new Thickness(5) : new Thickness(0);
        }
    }
}
