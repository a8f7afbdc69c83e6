/*
 * Avalonia user control whose constructor builds its content from the paired markup.
 */
using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.DatabaseConfigs;

public partial class DatabaseConfigsPageView : UserControl
{
    public DatabaseConfigsPageView()
    {
        InitializeComponent();
    }
}
