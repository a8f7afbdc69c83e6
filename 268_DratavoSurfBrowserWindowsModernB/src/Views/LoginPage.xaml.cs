/*
 * Code-behind for the login page view. Its constructor only loads the XAML content, with no other
 * logic.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LoginPage.xaml
    /// </summary>
    public partial class LoginPage : UserControl
    {
        public LoginPage()
        {
            this.InitializeComponent();
        }
    }
}
