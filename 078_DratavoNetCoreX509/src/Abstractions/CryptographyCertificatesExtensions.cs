using System;

// ReSharper disable once CheckNamespace
namespace Dratavo.NetCore.X509.Abstractions;

/// <summary>Extended cryptography feature against <see cref="CryptographyCertificates"/></summary>
public static class CryptographyCertificatesExtensions
{
	/// <summary>Signs and encrypts the input data in a cryptographically safe way using certificates in <see cref="CryptographyCertificates"/>.</summary>
	/// <param name="certificates">The instance of <see cref="CryptographyCertificates"/> used for cryptography purpose.</param>
	/// <param name="data">The data to sign and encrypt.</param>
	/// <returns>The signed and encrypted data.</returns>
	/// <exception cref="ArgumentNullException">If <paramref name="certificates"/> is NULL</exception>
	public static byte[] SignEncrypt(this CryptographyCertificates certificates, byte[] data)
	{
		if (certificates is null)
			throw new ArgumentNullException(nameof(certificates));

		// The signing certificate needs a private key and the encryption certificate only the
		// recipient's public key.
		return CertificatesCryptographyOperations.SignEncrypt(data, certificates.SigningCertificate, certificates.EncryptionCertificate);
	}

	/// <summary>Decrypts the input data and checks the signature in a cryptographically safe way using certificates in <see cref="CryptographyCertificates"/>.</summary>
	/// <param name="certificates">The instance of <see cref="CryptographyCertificates"/> used for cryptography purpose.</param>
	/// <param name="data">The data to decrypt and whose signature to check.</param>
	/// <returns>The decrypted data whose signature has been checked.</returns>
	/// <exception cref="ArgumentNullException">If <paramref name="certificates"/> is NULL</exception>
	public static byte[] DecryptCheckSignature(this CryptographyCertificates certificates, byte[] data)
	{
		if (certificates is null)
			throw new ArgumentNullException(nameof(certificates));

		// The verifying side uses its own pair: the signer's public certificate and the decryption
		// certificate with a private key, the counterparts of the sender's pair.
		return CertificatesCryptographyOperations.DecryptCheckSignature(data, certificates.SignatureValidationCertificate, certificates.DecryptionCertificate);
	}
}
