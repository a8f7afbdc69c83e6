/*
 * Code-behind for a control whose copy button puts the displayed item text on the clipboard, while
 * a CopyAllNotificationMessage from the default messenger only replays the button's copy
 * animation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GalaSoft.MvvmLight.Messaging;

namespace Dratavo.InfoExtraction.Controls
{
    /// <summary>
    ///     Interaction logic for HashInfoControl.xaml
    /// </summary>
    public partial class HashControl : UserControl
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="HashControl" /> class.
        /// </summary>
        public HashControl()
        {
            InitializeComponent();

            Messenger.Default.Register<CopyAllNotificationMessage>(this, CopyAllNotification);
        }

        private void CopyAllNotification(CopyAllNotificationMessage obj)
        {
            CopyButton.BeginStoryboard(CopyStoryboard.Storyboard);
        }

        private void ButtonCopy_OnClick(object sender, RoutedEventArgs e)
        {
            // A null Text is replaced by an empty string before it reaches the clipboard.
            Clipboard.SetText(ItemBlock.Text ?? string.Empty);
        }
    }
}
