/*
 * Avalonia user control whose content is defined in its paired XAML markup.
 */
using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.SystemConfigs;

public partial class MsConfigInputView : UserControl
{
    public MsConfigInputView()
    {
        // Builds the XAML-defined content; named child controls exist only afterward.
        InitializeComponent();
    }
}
