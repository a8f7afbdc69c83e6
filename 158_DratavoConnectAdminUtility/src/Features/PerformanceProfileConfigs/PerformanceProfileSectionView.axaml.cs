using Avalonia.Controls;

namespace Dratavo.Connect.AdminUtility.Features.PerformanceProfileConfigs
{
    /// <summary>
    /// Section view for switching the active Action Scheduler performance profile.
    /// </summary>
    public partial class PerformanceProfileSectionView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceProfileSectionView"/> class.
        /// </summary>
        public PerformanceProfileSectionView()
        {
            // Loads the markup. This view sets no DataContext, so its bindings expect a
            // PerformanceProfileSectionViewModel from outside.
            InitializeComponent();
        }
    }
}
