using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dratavo.InfoExtraction.Controls
{
    /// <summary>
    ///     Interaction logic for MainAppControl.xaml
    /// </summary>
    public partial class MainAppControl : UserControl
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="MainAppControl" /> class.
        /// </summary>
        public MainAppControl()
        {
            // Builds the element tree from MainAppControl.xaml; must run before any child element
            // is used.
            InitializeComponent();
        }
    }
}
