/*
 * Code-behind for an Avalonia user control whose layout and behaviour come from its paired markup.
 */
#pragma warning disable IL2026 // Using member which has 'RequiresUnreferencedCodeAttribute' can break functionality when trimming application code

using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.SystemConfigs;

/// <summary>
/// SelectFsCertificateView.
/// </summary>
public partial class SelectFsCertificateView : UserControl
{
    public SelectFsCertificateView()
    {
        // Builds the controls declared in markup; without this call the view renders empty.
        InitializeComponent();
    }
}
