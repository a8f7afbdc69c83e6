#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using Microsoft.Win32;
using CloudLinkAdminUtility.Data;
using CloudLinkAdminUtility.Views;

#endregion

namespace CloudLinkAdminUtility.ViewModels
{
	/// <summary>
	/// Represents the view model for the service hosting panel.
	/// </summary>
	public class ServiceHostingPanelViewModel : ViewModelBase
	{
		#region Fields

		private string _fqdn;
		private X509Certificate2 _selectedCertificate;

		#endregion

		/// <summary>
		/// Initializes a new instance of the ServiceHostingPanelViewModel class.
		/// </summary>
		public ServiceHostingPanelViewModel()
		{
			// Certificates imported in this session are kept here and appended to the store
			// contents, so they appear in MatchingCertificates before the machine store lists
			// them.
			AddedPersonal = new List<X509Certificate2>();
		}

		#region Properties

		/// <summary>
		/// Gets the list of added personal certificates.
		/// </summary>
		public List<X509Certificate2> AddedPersonal { get; set; }

		/// <summary>
		/// Gets the list of certificates that match the specified criteria.
		/// </summary>
		public List<X509Certificate2> MatchingCertificates => GetCertificates();

		/// <summary>
		/// Gets or sets the selected certificate.
		/// </summary>
		public X509Certificate2 SelectedCertificate
		{
			get
			{
				return _selectedCertificate;
			}

			set
			{
				_selectedCertificate = value;
				OnPropertyChanged(() => SelectedCertificate);
			}
		}

		/// <summary>
		/// This method is used to import a certificate file and add it to the list of certificates.
		/// </summary>
		public void ImportSelectedCertificate()
		{
			OpenFileDialog ofd = null;
			CertificatePasswordDialog cpd = null;
			try
			{
				ofd = new OpenFileDialog();
				ofd.Filter = Properties.Resources.CertificateFilesFilter;
				ofd.Multiselect = false;

				if (ofd.ShowDialog() != true)
				{
					return;
				}

				cpd = new CertificatePasswordDialog();
				if (cpd.ShowDialog() != true)
				{
					return;
				}

				// PersistKeySet with MachineKeySet keeps the private key in the machine key store
				// rather than the user profile, and keeps it there after this object is released.
				X509Certificate2 certificate = new X509Certificate2(
					ofd.FileName,
					cpd.ResponseText,
					X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.MachineKeySet);

				// A file without a private key, such as a plain .cer, is rejected here even though
				// the file filter offers it.
				if (!certificate.HasPrivateKey)
				{
					MessageBox.Show(Properties.Resources.MessageNoPrivateKey, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				// Duplicates are found by thumbprint against the machine store plus earlier
				// imports. Each read of MatchingCertificates reopens the store.
				bool doesCertificateExist = MatchingCertificates.Any(c => string.Equals(c.Thumbprint, certificate.Thumbprint));
				if (!doesCertificateExist)
				{
					AddedPersonal.Add(certificate);
					// The list change is raised before the selection, so the bound list already
					// holds the new certificate when the selection moves to it.
					OnPropertyChanged(() => MatchingCertificates);
					_selectedCertificate = certificate;
					OnPropertyChanged(() => SelectedCertificate);
				}
				else
				{
					MessageBox.Show(Properties.Resources.MessageCertificateAlreadyExists, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
			catch (Exception ex)
			{
				// Any load failure, such as a wrong password or an unreadable file, shows only the
				// innermost exception message and is not logged.
				MessageBox.Show(ex.GetBaseException().Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				if (ofd != null)
				{
					ofd = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the FQDN (Fully Qualified Domain Name) of the service.
		/// </summary>
		public string Fqdn
			{
			get
			{
				return _fqdn;
			}
			set
			{
				_fqdn = value;
				OnPropertyChanged(() => Fqdn);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Retrieves a list of X509 certificates from the local machine's "My" store.
		/// </summary>
		/// <returns>A list of X509 certificates that have a private key.</returns>
		private List<X509Certificate2> GetCertificates()
		{
			List<X509Certificate2> certs = new List<X509Certificate2>();
			X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
			try
			{
				store.Open(OpenFlags.ReadOnly);

				foreach (X509Certificate2 cert in store.Certificates.Cast<X509Certificate2>())
				{
					if (cert.HasPrivateKey)
					{
						certs.Add(cert);
					}
				}
			}
			finally
			{
				store.Close();
			}

			certs.AddRange(AddedPersonal);
			return certs;
		}

		#endregion
	}
}
