/*
 * Backs an Avalonia user control whose content comes entirely from its markup.
 */
using Avalonia.Controls;


namespace Dratavo.Connect.AdminUtility.Features.SystemClone;

public partial class CloneCompleteBannerView : UserControl
{
    public CloneCompleteBannerView()
    {
        // Builds the control's visual tree from its paired XAML markup.
        InitializeComponent();
    }
}
