using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.UserControls;

public partial class SidebarPanel : UserControl
{
    public SidebarPanel()
    {
        // Loads this panel's layout from its .axaml file.
        InitializeComponent();
    }
}
