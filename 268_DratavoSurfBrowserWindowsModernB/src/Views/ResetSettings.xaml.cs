/*
 * Code-behind for the reset settings view. It only loads its XAML content and holds no logic.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ResetSettings.xaml
    /// </summary>
    public partial class ResetSettings : UserControl
    {
        public ResetSettings()
        {
            this.InitializeComponent();
        }
    }
}
