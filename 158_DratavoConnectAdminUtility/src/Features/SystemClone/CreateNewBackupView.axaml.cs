/*
 * Avalonia user control whose visual layout is defined in paired XAML markup.
 */
using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.SystemClone;

public partial class CreateNewBackupView : UserControl
{
    public CreateNewBackupView()
    {
        // Loads the markup-defined content; without this call the control stays empty.
        this.InitializeComponent();
    }
}
