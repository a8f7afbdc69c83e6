/*
 * Contract for issuing a component's encryption certificate with its key-encryption and
 * data-encryption keys, each returned as a secured string and as raw bytes. It also produces a
 * data-encryption key from a certificate plus an encrypted key-encryption key.
 */
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.Common.Certificate;

public interface ICertificateEncryptionUtilities
{
	void GenerateDekByEncryptionCertForComponent(X509Certificate2 cert, string base64KekEncrypted, out string dataEncryptionKeySecured, out byte[] dataEncryptionKeyBytes);

	(X509Certificate2 Certificate, string CertificatePassword) GenerateEncryptionCertForComponent(
		string componentName,
		int numYearsValid,
		ICertificateUtilities certificateUtilities,
		out string keyEncryptionKeySecured,
		out byte[] keyEncryptionKeyBytes,
		out string dataEncryptionKeySecured,
		out byte[] dataEncryptionKeyBytes);

	string BuildEncryptionCertPassword(string baseString);
}
