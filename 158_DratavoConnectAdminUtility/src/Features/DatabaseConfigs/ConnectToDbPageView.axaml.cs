using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Dratavo.Connect.AdminUtility.Features.DatabaseConfigs;

public partial class ConnectToDbPageView : UserControl
{
    public ConnectToDbPageView()
    {
        InitializeComponent();
    }
}
