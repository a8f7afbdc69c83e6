/*
 * A user control whose constructor only calls InitializeComponent to build its markup-defined
 * content.
 */
using Avalonia.Controls;
using FluentAvalonia.UI.Controls;

namespace Dratavo.Connect.AdminUtility.Dialog;

public partial class DialogLoadingView: UserControl
{
    public DialogLoadingView()
    {
        InitializeComponent();
    }
}
