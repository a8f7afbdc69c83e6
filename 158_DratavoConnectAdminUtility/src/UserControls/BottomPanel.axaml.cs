using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.UserControls;

public partial class BottomPanel : UserControl
{
    public BottomPanel()
    {
        // Loads the layout declared in the matching .axaml file.
        InitializeComponent();
    }
}
