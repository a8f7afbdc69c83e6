using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Dratavo.InfoExtraction.Properties;

namespace Dratavo.InfoExtraction.Controls
{
    /// <summary>
    ///     Interaction logic for BottomButtonsControl.xaml
    /// </summary>
    public partial class BottomButtonsControl : UserControl
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="BottomButtonsControl" /> class.
        /// </summary>
        public BottomButtonsControl()
        {
            // Loads the XAML layout; HelpButton and CopyAllButton are assigned only after this
            // call returns.
            InitializeComponent();
        }
    }
}
