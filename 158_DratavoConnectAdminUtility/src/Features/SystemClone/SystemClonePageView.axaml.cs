/*
 * Builds the system clone page control by loading its Avalonia XAML layout.
 */
using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.SystemClone;

public partial class SystemClonePageView : UserControl
{
    public SystemClonePageView()
    {
        InitializeComponent();
    }
}
