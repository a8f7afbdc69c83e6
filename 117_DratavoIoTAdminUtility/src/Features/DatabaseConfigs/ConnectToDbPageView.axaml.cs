/*
 * Code-behind for the database connection page; it only loads its markup.
 */
using Avalonia.Controls;

namespace Dratavo.IoT.AdminUtility.Features.DatabaseConfigs;

public partial class ConnectToDbPageView : UserControl
{
    public ConnectToDbPageView()
    {
        InitializeComponent();
    }
}
