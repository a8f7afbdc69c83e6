/*
 * Builds an X509Certificate2 from a configured SystemCertificate. ToX509Certificate2 converts the
 * certificate text, and the key text when it is requested, through HexString.GetBytes.
 * DecodeCertificate then creates the certificate and attaches a private key that it decrypts from
 * the key blob. Missing certificate data or any exception gives null instead of a throw.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dratavo.Cryptography;
using Dratavo.Utilities;

namespace Dratavo.HelpDesk.Service.RemoteControl
{
	[ExcludeFromCodeCoverage]
	internal static class SystemCertificateConverter
	{
		public static X509Certificate2 ToX509Certificate2(SystemCertificate systemCertificate, bool exportKey)
		{
			if (systemCertificate == null || string.IsNullOrEmpty(systemCertificate.CertificateData))
			{
				return null;
			}

			try
			{
				// If exportKey is false or there is no key data, the certificate comes back
				// without a private key.
				var privateKey = exportKey && !string.IsNullOrEmpty(systemCertificate.KeyData)
					                 ? HexString.GetBytes(systemCertificate.KeyData)
					                 : null;

				return DecodeCertificate(HexString.GetBytes(systemCertificate.CertificateData), privateKey);
			}
			catch (Exception)
			{
				return null;
			}
		}
		

		private static X509Certificate2 DecodeCertificate(byte[] certificate, byte[] privateKey)
		{
			var x509Key = new X509Certificate2(certificate);

			if (privateKey == null)
			{
				return x509Key;
			}

			byte[] key;
			using (var pdb = new PasswordDeriveBytes(new byte[0], null))
			{
				pdb.IterationCount = 1;

				using (var v = TripleDES.Create())
				{
					v.Mode = CipherMode.CBC;
					v.Key = pdb.CryptDeriveKey("TripleDES", "SHA1", 0, (v.IV = new byte[8]));
					// The blob's first 8 bytes stay as they are and only the rest is decrypted
					// with TripleDES in CBC mode. For example, a 600-byte blob sends 592 bytes to
					// the decryptor.
					var stream = new System.IO.MemoryStream(privateKey, 8, privateKey.Length - 8);
					var decStream = new CryptoStream(stream, v.CreateDecryptor(), CryptoStreamMode.Read);
					var decData = new byte[privateKey.Length - 8];
					var decLength = decStream.Read(decData, 0, privateKey.Length - 8);
					// The key is those 8 leading bytes followed by the decrypted bytes, sized by
					// the count Read returned.
					key = new byte[decLength + 8];
					Array.Copy(privateKey, key, 8);
					Array.Copy(decData, 0, key, 8, decLength);
				}
			}

			x509Key.PrivateKey = AsymmetricAlgorithmFactory.CreateRSAServiceProvider(key, 1, true);

			return x509Key;
		}
	}
}
