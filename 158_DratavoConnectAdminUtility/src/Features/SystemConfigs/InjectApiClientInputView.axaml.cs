/*
 * Avalonia code-behind for the API client input form, which loads its markup when constructed.
 */
using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.SystemConfigs;

public partial class InjectApiClientInputView : UserControl
{
    public InjectApiClientInputView()
    {
        InitializeComponent();
    }
}
