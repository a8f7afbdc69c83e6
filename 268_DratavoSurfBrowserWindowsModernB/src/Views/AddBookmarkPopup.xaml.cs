namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views
{
    using System.Windows.Controls;

    public partial class AddBookmarkPopup : UserControl
    {
        public AddBookmarkPopup()
        {
            // Only loads the markup defined in the matching XAML file.
            this.InitializeComponent();
        }
    }
}
