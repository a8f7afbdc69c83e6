/*
 * Adds a trusted host from the typed name through the DataContext's SecurityPanelViewModel, then
 * clears the text box for the next entry.
 */
using System.Windows;
using System.Windows.Controls;
using CloudLinkAdminUtility.ViewModels;

#nullable disable
namespace CloudLinkAdminUtility.Controls;

/// <summary>
/// Interaction logic for SecurityPanelControl.xaml
/// </summary>
public partial class SecurityPanelControl : UserControl
{
  public SecurityPanelControl() => this.InitializeComponent();

  private void OnNewTrustedHost(object sender, RoutedEventArgs e)
  {
    (this.DataContext as SecurityPanelViewModel).AddNewTrustedHost(this.NewTrustedHostName.Text);
    this.NewTrustedHostName.Text = null;
  }
}
