/*
 * Deletes the trusted host this control displays by passing its bound HostInfo's Id to the shared
 * security panel view model.
 */
using System.Windows;
using System.Windows.Controls;
using CloudLinkAdminUtility.Data;
using CloudLinkAdminUtility.ViewModels;

#nullable disable
namespace CloudLinkAdminUtility.Controls;

/// <summary>Interaction logic for HostControl.xaml</summary>
public partial class HostControl : UserControl
{
  public HostControl() => this.InitializeComponent();

  private void OnDelete(object sender, RoutedEventArgs e)
  {
    // The DataContext must be a HostInfo; otherwise the cast yields null and reading Id throws.
    HostInfo dataContext = this.DataContext as HostInfo;
    MainViewModel.Instance.SecurityPanelViewModel.DeleteTrustedHost(dataContext.Id);
  }
}
