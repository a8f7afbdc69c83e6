using Avalonia.Controls;

namespace Dratavo.IoT.AdminUtility.Features.SystemConfigs;

public partial class InjectAdminUserInputView : UserControl
{
    public InjectAdminUserInputView()
    {
        // Loads the compiled XAML; the bindings to the view model only exist after this call.
        InitializeComponent();
    }
}
