namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LoginWebView.xaml.
    /// </summary>
    public partial class LoginWebView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoginWebView"/> class.
        /// </summary>
        public LoginWebView()
        {
            // Loads LoginWebView.xaml and creates its named elements; keep it as the constructor's
            // first step.
            this.InitializeComponent();
        }
    }
}
