/*
 * Avalonia user control whose constructor only loads its markup layout.
 */
using Avalonia.Controls;

namespace Dratavo.IoT.AdminUtility.Features.SystemConfigs;

public partial class SystemConfigsPageView : UserControl
{
    public SystemConfigsPageView()
    {
        // Without this call the control shows none of its markup content.
        InitializeComponent();
    }
}
