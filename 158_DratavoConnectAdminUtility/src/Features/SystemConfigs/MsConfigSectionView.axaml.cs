/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
namespace Dratavo.Connect.AdminUtility.Features.SystemConfigs;

using Avalonia.Controls;

public partial class MsConfigSectionView : UserControl
{
    public MsConfigSectionView() => InitializeComponent();
}
