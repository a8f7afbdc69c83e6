using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using FluentAvalonia.UI.Controls;
using Dratavo.IoT.AdminUtility.Dialog;
using Dratavo.IoT.Installer.Common.Services;

namespace Dratavo.IoT.AdminUtility.Features.ProtocolAdapterConfigs;

public partial class ProtocolAdapterConfigsPageView : UserControl
{
    /// <summary>
    /// The view only renders the page view model. Selection and prefill logic live in the view
    /// model.
    /// </summary>
    public ProtocolAdapterConfigsPageView()
    {
        InitializeComponent();
    }
}
