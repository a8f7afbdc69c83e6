using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dratavo.InfoExtraction.Controls
{
    /// <summary>
    ///     Interaction logic for PublisherInfoControl.xaml
    /// </summary>
    public partial class PublisherControl : UserControl
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="PublisherControl" /> class.
        /// </summary>
        public PublisherControl()
        {
            // Builds the element tree from PublisherInfoControl.xaml; must run before any child
            // element is used.
            InitializeComponent();
        }
    }
}
