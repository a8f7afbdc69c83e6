/*
 * Code-behind that loads this control's layout from its markup.
 */
using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.SystemConfigs;

public partial class FsConfigSectionView : UserControl
{
    public FsConfigSectionView()
    {
        InitializeComponent();
    }
}
