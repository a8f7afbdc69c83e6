/*
 * Avalonia user control whose constructor loads its markup-defined layout through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.PerformanceProfileConfigs;

public partial class PerformanceProfilePageView : UserControl
{
    public PerformanceProfilePageView()
    {
        InitializeComponent();
    }
}
