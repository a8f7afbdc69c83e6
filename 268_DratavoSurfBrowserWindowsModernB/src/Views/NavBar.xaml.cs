/*
 * Code-behind for the navigation bar. It shows the address bar placeholder only while the text is
 * empty or whitespace, and keeps the search bar 10 units wider than the centre grid. It also
 * supplies placement callbacks for three popups. Each callback returns a single placement built
 * from the popup's width and fixed numbers, and ignores the target size and offset.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views
{
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Interaction logic for NavBar.xaml.
    /// </summary>
    public partial class NavBar
    {
        /// <summary>
        /// These are used by the user info popup. Its right edge lands 18 units right of the
        /// target's left edge, and its top lands 30 units below the target's top.
        /// </summary>
        private const int PopupWidthOffSet = 18;
        private const int PopUpVerticalOffSet = 30;

        public NavBar()
        {
            this.InitializeComponent();
        }

        [Obfuscation(Exclude = true)]
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }

            // The placeholder is part of the TextBox's control template, so it is found there by
            // name. If it is missing, nothing changes.
            var placeholder = tb.Template.FindName("AddressBarPlaceholder", tb) as Label;
            if (placeholder == null)
            {
                return;
            }

            placeholder.Visibility = string.IsNullOrWhiteSpace(tb.Text) ?
                Visibility.Visible :
                Visibility.Collapsed;
        }

        [Obfuscation(Exclude = true)]
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // This runs on every size change of the control, so the search bar follows the centre
            // grid's current laid-out width plus 10.
            this.SearchBar.Width = this.CenterGrid.ActualWidth + 10;
        }

        [Obfuscation(Exclude = true)]
        private CustomPopupPlacement[] GetNotificationPopupPlacement(
           Size popupSize,
           Size targetSize,
           Point offset)
        {
            // The right edge sits 20 units right of the target's left edge, 32 units down. For
            // example, a 300-wide popup is placed at (-280, 32).
            var placement = new CustomPopupPlacement(
                new Point(-popupSize.Width + 20, 32), PopupPrimaryAxis.None);

            return new[] { placement };
        }

        [Obfuscation(Exclude = true)]
        private CustomPopupPlacement[] GetAppMenuPopupPlacement(
           Size popupSize,
           Size targetSize,
           Point offset)
        {
            // This shifts the popup horizontally: its right edge lands 5 units
            // left of the target.
            const int HorizontalOffset = -5;

            // The top edge lines up with the target's top, since y is 0.
            var placement = new CustomPopupPlacement(
                new Point(-popupSize.Width + HorizontalOffset, 0), PopupPrimaryAxis.None);

            return new[] { placement };
        }

        [Obfuscation(Exclude = true)]
        private CustomPopupPlacement[] GetUserInfoPopupPlacement(
           Size popupSize,
           Size targetSize,
           Point offset)
        {
            // For example, a 200-wide popup is placed at (-182, 30). Its primary axis is
            // Horizontal, so WPF shifts it along x if it would cross a screen edge.
            var placement = new CustomPopupPlacement(
                new Point(-popupSize.Width + PopupWidthOffSet, PopUpVerticalOffSet), PopupPrimaryAxis.Horizontal);

            return new[] { placement };
        }
    }
}
