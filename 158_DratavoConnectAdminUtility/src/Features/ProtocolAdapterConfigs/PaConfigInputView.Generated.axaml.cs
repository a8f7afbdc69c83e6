/*
 * Defines an Avalonia user control whose constructor builds its visual content from the paired
 * markup.
 */
namespace Dratavo.Connect.AdminUtility.Features.ProtocolAdapterConfigs
{
    /// <summary>
    /// PaConfigInputView
    /// </summary>
    public partial class PaConfigInputView : global::Avalonia.Controls.UserControl
    {
        public PaConfigInputView()
        {
            // Runs the generated initializer, with true requesting the markup load, before the
            // control is used.
            InitializeComponent(true);
        }
    }
}
