using Avalonia.Controls;
// ReSharper disable InconsistentNaming

namespace Dratavo.Connect.AdminUtility.Features.Watchdog
{
    // ReSharper disable once PartialTypeWithSinglePart
    public partial class WatchdogPageView : UserControl
    {
        /// <summary>
        /// Wiring (grid items, per-row toggle, admin gating) is declared in the XAML and the view
        /// model.
        /// </summary>
        public WatchdogPageView()
        {
            // Must run first so the named XAML controls exist.
            InitializeComponent();
        }
    }
}
