using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.NetCore.X509;

/// <summary>Cryptography operations related to <see cref="X509Certificate2Collection"/>.</summary>
public static class CertificatesCryptographyOperations
{
	/// <summary>Signs and encrypts the input data in a cryptographically safe way.</summary>
	/// <param name="data">The data to sign and encrypt.</param>
	/// <param name="signingCertificate">The certificate to be used for signing.</param>
	/// <param name="encryptionCertificate">The certificate to be used for encrypting.</param>
	/// <returns>The signed and encrypted data.</returns>
	[SuppressMessage("ReSharper", "UnusedMember.Global")]
	public static byte[] SignEncrypt(byte[] data, X509Certificate2 signingCertificate, X509Certificate2 encryptionCertificate)
	{
		// Signing happens before encryption, so the signature and signer certificate sit inside
		// the envelope and are hidden from anyone without the decryption key.
		var signedPayload = Sign(data, signingCertificate);
		var encryptedPayload = Encrypt(signedPayload, encryptionCertificate);

		return encryptedPayload;
	}

	/// <summary>Decrypts and checks the signature of the input data in a cryptographically safe way.</summary>
	/// <param name="data">The data to decrypt and whose signature to check.</param>
	/// <param name="signingCertificate">The certificate we expect to have signed this payload against.</param>
	/// <param name="encryptionCertificate">The certificate to be used for decrypting.</param>
	/// <returns>The decrypted and signature-validated data.</returns>
	/// <exception cref="CryptographicException">One or both of the signature and the signing and/or encryption certificates' validation failed.</exception>
	public static byte[] DecryptCheckSignature(byte[] data, X509Certificate2 signingCertificate, X509Certificate2 encryptionCertificate)
	{
		// Must mirror SignEncrypt in reverse: the envelope is opened first, then the inner signed
		// message is verified.
		var decryptedSignedPayload = Decrypt(data, encryptionCertificate);
		var unsignedPayload = CheckSignatureGetUnsigned(decryptedSignedPayload, signingCertificate);

		return unsignedPayload;
	}

	/// <summary>Signs the input data in a cryptographically safe way.</summary>
	/// <param name="data">The data to sign.</param>
	/// <param name="certificate">The certificate to use for signing.</param>
	/// <returns>The signed data.</returns>
	public static byte[] Sign(byte[] data, X509Certificate2 certificate)
	{
		if (data == null)
			throw new ArgumentNullException(nameof(data));

		if (certificate == null)
			throw new ArgumentNullException(nameof(certificate));

		// The content is embedded (not detached), so the encoded message carries the data along
		// with the signature.
		var contentInfo = new ContentInfo(data);
		var signedCms = new SignedCms(contentInfo);
		var cmsSigner = new CmsSigner(certificate);
		signedCms.ComputeSignature(cmsSigner);

		return signedCms.Encode();
	}

	/// <summary>Decodes and checks the signature of the given data.</summary>
	/// <param name="data">The signed data to decode and check.</param>
	/// <param name="certificate">The certificate we expect to have signed this data.</param>
	/// <returns>The unsigned data.</returns>
	/// <exception cref="CryptographicException">The signature or signing certificate's validation failed.</exception>
	public static byte[] CheckSignatureGetUnsigned(byte[] data, X509Certificate2 certificate)
	{
		if (data == null)
			throw new ArgumentNullException(nameof(data));

		if (certificate == null)
			throw new ArgumentNullException(nameof(certificate));

		var signedCms = new SignedCms();
		signedCms.Decode(data);

		// Passing true checks the signature only and skips chain building, which lets self-signed
		// certificates be verified.
		signedCms.CheckSignature(new X509Certificate2Collection(certificate), true);
		// CheckSignature alone accepts any signer whose certificate is embedded in the message, so
		// the first signer's thumbprint is compared with the expected certificate to reject data
		// signed by anyone else.
		if (signedCms.SignerInfos[0].Certificate.Thumbprint != certificate.Thumbprint)
			throw new CryptographicException("Unexpected signer certificate");

		return signedCms.ContentInfo.Content;
	}

	/// <summary>Encrypts the input data in a cryptographically safe way.</summary>
	/// <param name="data">The data to encrypt.</param>
	/// <param name="certificate">The certificate to use for encrypting.</param>
	/// <returns>The encrypted data.</returns>
	public static byte[] Encrypt(byte[] data, X509Certificate2 certificate)
	{
		if (data == null)
			throw new ArgumentNullException(nameof(data));

		if (certificate == null)
			throw new ArgumentNullException(nameof(certificate));

		var contentInfo = new ContentInfo(data);
		var envelopedCms = new EnvelopedCms(contentInfo);
		// Only the holder of this certificate's private key can later decrypt the envelope.
		var cmsRecipient = new CmsRecipient(certificate);
		envelopedCms.Encrypt(cmsRecipient);

		return envelopedCms.Encode();
	}

	/// <summary>Decrypts the input data in a cryptographically safe way.</summary>
	/// <param name="data">The data to decrypt.</param>
	/// <param name="certificate">The certificate to use for decrypt.</param>
	/// <returns>The decrypted data.</returns>
	public static byte[] Decrypt(byte[] data, X509Certificate2 certificate)
	{
		if (data == null)
			throw new ArgumentNullException(nameof(data));

		if (certificate == null)
			throw new ArgumentNullException(nameof(certificate));

		var envelopedCms = new EnvelopedCms();
		envelopedCms.Decode(data);

		// The given certificate must carry the private key matching a recipient of the envelope,
		// otherwise decryption throws CryptographicException.
		envelopedCms.Decrypt(new X509Certificate2Collection(certificate));
		return envelopedCms.ContentInfo.Content;
	}
}
