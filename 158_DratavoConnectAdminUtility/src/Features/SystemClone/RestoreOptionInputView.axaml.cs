/*
 * Avalonia user control whose constructor only loads its layout from the paired markup.
 */
namespace Dratavo.Connect.AdminUtility.Features.SystemClone;

using System.Diagnostics.CodeAnalysis;

using Avalonia.Controls;
using Avalonia.Interactivity;

[ExcludeFromCodeCoverage]
public partial class RestoreOptionInputView : UserControl
{
    public RestoreOptionInputView()
    {
        // Builds the child controls from the markup; they do not exist before this call.
        this.InitializeComponent();
    }
}
