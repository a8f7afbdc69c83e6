/*
 * Code-behind for the interim page control; the constructor only loads its markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Dratavo.Connect.AdminUtility.Interim;

public partial class InterimPageView : UserControl {
    public InterimPageView() {
        InitializeComponent();
    }
}
