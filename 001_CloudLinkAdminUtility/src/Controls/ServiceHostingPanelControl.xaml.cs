/*
 * Forwards the certificate import button to the shared service hosting view model and opens a
 * certificate details window as a modal dialog.
 */
using System.Windows;
using System.Windows.Controls;
using CloudLinkAdminUtility.ViewModels;
using CloudLinkAdminUtility.Views;

#nullable disable
namespace CloudLinkAdminUtility.Controls;

/// <summary>Interaction logic for ServiceHostingPanelControl.xaml</summary>
public partial class ServiceHostingPanelControl : UserControl
{
  public ServiceHostingPanelControl() => this.InitializeComponent();

  private void OnImportSelectedCertificate(object sender, RoutedEventArgs e)
  {
    MainViewModel.Instance.ServiceHostingPanelViewModel.ImportSelectedCertificate();
  }

  /// <summary>
  /// ShowDialog blocks until the details window closes.
  /// </summary>
  private void OnDetails(object sender, RoutedEventArgs e) => new CertificateDetailsWindow().ShowDialog();
}
