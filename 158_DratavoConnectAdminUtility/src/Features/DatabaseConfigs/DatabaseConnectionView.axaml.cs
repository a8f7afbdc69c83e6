/*
 * Avalonia user control whose constructor only loads its layout from the paired markup.
 */
using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.DatabaseConfigs;

public partial class DatabaseConnectionView : UserControl
{
    public DatabaseConnectionView()
    {
        InitializeComponent();
    }
}
