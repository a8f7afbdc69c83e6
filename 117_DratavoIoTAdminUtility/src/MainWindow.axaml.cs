using Avalonia;
using Avalonia.Controls;
using FluentAvalonia.UI.Windowing;

namespace Dratavo.IoT.AdminUtility;

public partial class MainWindow : AppWindow
{
    public MainWindow()
    {
        // Loads the XAML layout, whose bindings expect a MainWindowViewModel as DataContext.
        InitializeComponent();
    }
}
