/*
 * Code-behind for the clone steps view, which only loads its XAML layout when constructed.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using FluentAvalonia.UI.Controls;
using FluentAvalonia.UI.Media;

namespace Dratavo.Connect.AdminUtility.Features.SystemClone;

[SuppressMessage("AvaloniaXamlIntelliJIDEAInspections", "AvaloniaXamlItemNotResolvedInspection")]
public partial class CloneStepsView : UserControl
{
    public CloneStepsView()
    {
        InitializeComponent();
    }
}
