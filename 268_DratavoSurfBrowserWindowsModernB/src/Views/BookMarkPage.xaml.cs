namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views
{
    using System.Windows.Controls;

    public partial class BookMarkPage : UserControl
    {
        public BookMarkPage()
        {
            // Only loads the markup defined in the matching XAML file.
            this.InitializeComponent();
        }
    }
}
