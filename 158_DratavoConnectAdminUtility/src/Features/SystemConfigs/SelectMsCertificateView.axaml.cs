/*
 * Avalonia user control whose constructor just loads the layout from its paired XAML.
 */
using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.SystemConfigs
{
    public partial class SelectMsCertificateView : UserControl
    {
        public SelectMsCertificateView()
        {
            InitializeComponent();
        }
    }
}
