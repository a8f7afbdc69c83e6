/*
 * Code-behind for the history list view. It runs the command held by ScrollCommand when scrolling
 * reaches the exact bottom. It also shows the template's placeholder label while the search box
 * text is empty or whitespace, and hides it otherwise.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for HistoryPage.xaml
    /// </summary>
    public partial class HistoryPage : UserControl
    {
        public HistoryPage()
        {
            this.InitializeComponent();
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The offset must be above zero, so a list that fits without scrolling never fires.
            // The bottom match is exact, with no tolerance, unlike a near-bottom check.
            if (e.VerticalOffset > 0 && e.VerticalOffset + e.ViewportHeight == e.ExtentHeight)
            {
                // Scroll reached the bottom
                this.ScrollCommand.Command.Execute(e);
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is TextBox tb))
            {
                return;
            }

            // The label is part of the TextBox's control template, so it is looked up there by
            // name. If it is missing, nothing changes.
            if (!(tb.Template.FindName("HistoryPlaceholder", tb) is Label placeholder))
            {
                return;
            }

            placeholder.Visibility = string.IsNullOrWhiteSpace(tb.Text) ?
                Visibility.Visible :
                Visibility.Collapsed;
        }
    }
}
