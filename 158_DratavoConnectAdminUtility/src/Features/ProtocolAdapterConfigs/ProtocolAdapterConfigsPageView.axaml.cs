/*
 * Code-behind for the protocol adapter configuration page. Its constructor only loads the markup
 * through InitializeComponent.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using Dratavo.Connect.AdminUtility.Dialog;
using Dratavo.Connect.Installer.Common.Services;

namespace Dratavo.Connect.AdminUtility.Features.ProtocolAdapterConfigs;

public partial class ProtocolAdapterConfigsPageView : UserControl
{
    public ProtocolAdapterConfigsPageView()
    {
        InitializeComponent();
    }
}
