using System.Windows;

namespace CloudLinkAdminUtility.Views
{
	/// <summary>
	/// Asks for the password of a certificate file being imported.
	/// </summary>
	public partial class CertificatePasswordDialog : Window
	{
		public CertificatePasswordDialog()
		{
			InitializeComponent();
		}

		public string ResponseText => Password.Password;

		private void OnOk(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
