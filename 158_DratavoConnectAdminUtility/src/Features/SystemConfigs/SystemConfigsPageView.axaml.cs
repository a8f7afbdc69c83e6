/*
 * Code-behind for the system configs page; it loads its XAML markup when constructed.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Dratavo.Connect.AdminUtility.Features.SystemConfigs;

public partial class SystemConfigsPageView : UserControl
{
    public SystemConfigsPageView()
    {
        InitializeComponent();
    }
}
