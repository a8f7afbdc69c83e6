/*
 * Code-behind for the bookmark edit popup. It only loads its XAML content and has no logic of its
 * own.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for EditBookMarkPopup.xaml
    /// </summary>
    public partial class EditBookMarkPopup : UserControl
    {
        public EditBookMarkPopup()
        {
            this.InitializeComponent();
        }
    }
}
