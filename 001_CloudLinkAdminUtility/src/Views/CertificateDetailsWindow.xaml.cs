using System.Windows;
using CloudLinkAdminUtility.ViewModels;

namespace CloudLinkAdminUtility.Views
{
	/// <summary>
	/// Shows the certificate selected in the service hosting panel.
	/// </summary>
	public partial class CertificateDetailsWindow : Window
	{
		public CertificateDetailsWindow()
		{
			InitializeComponent();
			DataContext = MainViewModel.Instance.ServiceHostingPanelViewModel.SelectedCertificate;
		}
	}
}
