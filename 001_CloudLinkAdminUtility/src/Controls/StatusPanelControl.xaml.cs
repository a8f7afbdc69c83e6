/*
 * Shows the status panel and, once at construction, fills the version label with VERSION followed
 * by the MainViewModel singleton's assembly version.
 */
using CloudLinkAdminUtility.ViewModels;
using System.Windows.Controls;

namespace CloudLinkAdminUtility.Controls
{
    /// <summary>
    /// Interaction logic for ComponentPanelControl.xaml
    /// </summary>
    public partial class StatusPanelControl : UserControl
    {
        public StatusPanelControl()
        {
            InitializeComponent();
            lbl_version.Content = "VERSION " + MainViewModel.Instance.AssemblyVersion;
        }
    }
}
