/*
 * Code-behind for a WPF page that adds no logic beyond loading its markup.
 */
using System.Windows.Controls;

namespace Dratavo.HelpDesk.Utility.Admin.Framework.UserControls.Pages
{
    /// <summary>
    /// Interaction logic for ConfigurePortsControl.xaml
    /// </summary>
    public partial class ConfigurePortsControl : UserControl
    {
        public ConfigurePortsControl()
        {
            // Generated from the XAML; must run before any named element is used.
            this.InitializeComponent();
        }
    }
}
