using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.ProtocolAdapterConfigs
{
    /// <summary>
    /// A reusable Protocol Adapter configuration section view.
    /// </summary>
    public partial class PaConfigSectionView : UserControl
    {
        public PaConfigSectionView()
        {
            // Loads the markup; its bindings resolve against whatever DataContext the host
            // supplies.
            this.InitializeComponent();
        }
    }
}
