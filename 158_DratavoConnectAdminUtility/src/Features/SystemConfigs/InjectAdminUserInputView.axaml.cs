/*
 * Code-behind for an Avalonia user control that only loads its markup.
 */
using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.SystemConfigs;

public partial class InjectAdminUserInputView : UserControl
{
    public InjectAdminUserInputView()
    {
        InitializeComponent();
    }
}
