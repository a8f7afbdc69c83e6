/*
 * Avalonia user control whose only behavior is calling InitializeComponent on construction.
 */
using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.SimConfigs;

public partial class MqttSimConfigInputView : UserControl
{
    public MqttSimConfigInputView()
    {
        this.InitializeComponent();
    }
}
