/*
 * Code-behind for the download list view. When the user scrolls to within 20 units of the bottom,
 * it runs the command held by ScrollCommand and passes it the scroll event args.
 */
namespace Dratavo.SurfBrowser.WindowsModern.BrowserApp.Views
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DownloadPage.xaml
    /// </summary>
    public partial class DownloadPage : UserControl
    {
        public DownloadPage()
        {
            this.InitializeComponent();
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;
            // This fires when the viewport's bottom edge is within 20 units of the content end.
            // For example, 480 + 300 is at least 800 - 20. It fires again on each later scroll
            // change inside that band.
            if (scrollViewer != null && ((scrollViewer.VerticalOffset + scrollViewer.ViewportHeight) >= (scrollViewer.ExtentHeight - 20)))
            {
                // Scroll reached the bottom
                this.ScrollCommand.Command.Execute(e);
            }
        }
    }
}
