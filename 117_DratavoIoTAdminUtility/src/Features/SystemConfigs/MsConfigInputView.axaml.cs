/*
 * Code-behind for the Avalonia user control that shows the MS configuration inputs; it only loads
 * its layout.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Diagnostics.CodeAnalysis;
using Dratavo.IoT.AdminUtility.Validators;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.AdminUtility.Dialog;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.AdminUtility.Features.CertificateViewer;
using System.Security.Cryptography.X509Certificates;
using Dratavo.IoT.AdminUtility.Converters;
using Dratavo.IoT.Common.Installer;

namespace Dratavo.IoT.AdminUtility.Features.SystemConfigs;

public partial class MsConfigInputView : UserControl
{
    public MsConfigInputView()
    {
        // Loads the paired XAML markup; named controls exist only after this call.
        InitializeComponent();
    }
}
