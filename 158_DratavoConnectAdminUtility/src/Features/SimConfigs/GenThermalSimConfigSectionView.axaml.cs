using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.SimConfigs;

public partial class GenThermalSimConfigSectionView : UserControl
{
    public GenThermalSimConfigSectionView()
    {
        InitializeComponent();
    }
}
