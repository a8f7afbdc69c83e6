/*
 * Code-behind for a WPF page whose constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dratavo.HelpDesk.Utility.Admin.Framework.UserControls.Pages
{
    /// <summary>
    /// Interaction logic for CertificatesControl.xaml
    /// </summary>
    public partial class CertificatesControl : UserControl
    {
        public CertificatesControl()
        {
            // Builds the XAML-defined content; skipping it leaves the control empty.
            InitializeComponent();
        }
    }
}
