/*
 * Code-behind for the login screen. Besides loading its XAML, it holds one popup placement
 * callback that centres a loading spinner popup on its target and then shifts it by the given
 * offset.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views
{
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Interaction logic for LoginScreen.xaml.
    /// </summary>
    public partial class LoginScreen : UserControl
    {
        /// <summary>Initializes a new instance of the <see cref="LoginScreen"/> class.</summary>
        public LoginScreen()
        {
            this.InitializeComponent();
        }

        [Obfuscation(Exclude = true)]
        private CustomPopupPlacement[] GetLoadingSpinnerPopupPlacement(Size popupSize, Size targetSize, Point offset)
        {
            // Half of each size difference centres the popup. For example, target 400x300, popup
            // 100x50 and offset (0,0) give (150,125).
            var x = ((targetSize.Width - popupSize.Width) / 2) + offset.X;
            var y = ((targetSize.Height - popupSize.Height) / 2) + offset.Y;

            var placement = new CustomPopupPlacement(new Point(x, y), PopupPrimaryAxis.Horizontal);

            return new[] { placement };
        }
    }
}
