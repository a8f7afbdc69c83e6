using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.UserControls;

public partial class DbMessageBanner : UserControl
{
    public DbMessageBanner()
    {
        // Builds the banner from its .axaml markup.
        InitializeComponent();
    }
}
