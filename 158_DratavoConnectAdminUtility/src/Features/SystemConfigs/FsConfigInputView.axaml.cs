namespace Dratavo.Connect.AdminUtility.Features.SystemConfigs
{
    using Avalonia.Controls;

    /// <summary>
    /// View class for File System Configuration Input.
    /// </summary>
    public partial class FsConfigInputView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FsConfigInputView"/> class.
        /// </summary>
        public FsConfigInputView()
        {
            // Loads the paired XAML; the compiled bindings there require the DataContext to be an
            // FsConfigInputViewModel.
            InitializeComponent();
        }
    }
}
