namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views
{
    using System.Windows.Controls;

    public partial class SettingsPage : UserControl
    {
        public SettingsPage()
        {
            // Only loads the markup defined in the matching XAML file.
            this.InitializeComponent();
        }
    }
}
