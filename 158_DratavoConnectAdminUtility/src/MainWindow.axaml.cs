/*
 * Main window, a FluentAvalonia app window whose layout is loaded from its XAML.
 */
using Avalonia;
using Avalonia.Controls;
using FluentAvalonia.UI.Windowing;

namespace Dratavo.Connect.AdminUtility;

public partial class MainWindow : FAAppWindow
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
