namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NoNetworkScreen.xaml.
    /// </summary>
    public partial class NoNetworkScreen : UserControl
    {
        /// <summary>Initializes a new instance of the <see cref="NoNetworkScreen"/> class.</summary>
        public NoNetworkScreen()
        {
            // Loads the markup from NoNetworkScreen.xaml, creating its named elements.
            this.InitializeComponent();
        }
    }
}
