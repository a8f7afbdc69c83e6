using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.SimConfigs;

public partial class MqttSimConfigSectionView : UserControl
{
    public MqttSimConfigSectionView()
    {
        InitializeComponent();
    }
}
