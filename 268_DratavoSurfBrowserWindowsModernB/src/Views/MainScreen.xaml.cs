/*
 * Code-behind for the main screen. The constructor only loads its XAML.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views
{
    public partial class MainScreen
    {
        public MainScreen()
        {
            this.InitializeComponent();
        }
    }
}
