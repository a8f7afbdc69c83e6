/*
 * Converts remote control certificate models to database rows and back. ToData encrypts the
 * certificate and key strings with the supplied RSA key before they are placed in the row. ToModel
 * copies the row's fields across unchanged, so a model built from a row holds the stored,
 * encrypted strings.
 */
using System;
using System.Security;
using Dratavo.HelpDesk.Framework.Core.Cryptography;
using Dratavo.HelpDesk.Service.Contracts.RemoteControl;
using Dratavo.HelpDesk.Service.RemoteControl.Database.Interface;

namespace Dratavo.HelpDesk.Service.RemoteControl.RestApi.Models
{
	/// <summary>
	/// Converter for remote control certificates model
	/// </summary>
	public static class RemoteControlCertificateModelExtensions
	{
		/// <summary>
		/// Converts model to data
		/// </summary>
		/// <param name="certificate">Certificate object</param>
		/// <param name="rsaKey">RSA key</param>
		/// <returns>Certificate data</returns>
		public static RcCertificatesData ToData(this RemoteControlCertificateModel certificate, IRsaKey rsaKey)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException("certificate");
			}

			if (rsaKey == null)
			{
				throw new ArgumentNullException("rsaKey");
			}

			// Each field is encrypted on its own. A failure on either one throws before any row
			// object is built, so no partly encrypted row is ever returned.
			string certificateData = EncryptNullable(certificate.CertificateData, "RC certificate data", rsaKey);
			string keyData = EncryptNullable(certificate.KeyData, "RC key data", rsaKey);

			return new RcCertificatesData
			{
				MobiControlConnectionId = certificate.McId, 
				CertificateData = certificateData, 
				KeyData = keyData
			};
		}

		/// <summary>
		/// Converts data to model
		/// </summary>
		/// <param name="certificate">Certificates object</param>
		/// <returns>RC certificates model</returns>
		public static RemoteControlCertificateModel ToModel(this RcCertificatesData certificate)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException("certificate");
			}

			return new RemoteControlCertificateModel
			{
				McId = certificate.MobiControlConnectionId,
				CertificateData = certificate.CertificateData,
				KeyData = certificate.KeyData
			};
		}

		#region Private helpers
		private static string EncryptNullable(string data, string description, IRsaKey rsaKey)
		{
			// A null input skips encryption and stays null, so an absent field is carried through
			// as absent.
			string result = null;

			// TryEncryptLongPayload reports failure through its return value. The failure becomes
			// a SecurityException whose message names the field, for example "Failed to encrypt RC
			// key data".
			if (data != null && !rsaKey.TryEncryptLongPayload(data, out result))
			{
				throw new SecurityException("Failed to encrypt " + description);
			}

			return result;
		}
		#endregion
	}
}
