using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Dratavo.InfoExtraction.Controls
{
    /// <summary>
    ///     Interaction logic for FileInfoControl.xaml
    /// </summary>
    public partial class FileInfoControl : UserControl
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="FileInfoControl" /> class.
        /// </summary>
        public FileInfoControl()
        {
            // Builds the element tree from FileInfoControl.xaml; must run before any child element
            // is used.
            InitializeComponent();
        }
    }
}
