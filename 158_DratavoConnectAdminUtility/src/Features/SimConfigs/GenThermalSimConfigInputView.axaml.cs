using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.SimConfigs;

public partial class GenThermalSimConfigInputView : UserControl
{
    public GenThermalSimConfigInputView()
    {
        InitializeComponent();
    }
}
