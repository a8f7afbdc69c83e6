/*
 * Avalonia user control whose constructor only loads its AXAML-defined layout.
 */
using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.SystemClone;

public partial class AddToBackupView : UserControl
{
    public AddToBackupView()
    {
        InitializeComponent();
    }
}
