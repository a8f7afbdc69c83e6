/*
 * Protects data with RSA, using the private key of an X.509 certificate. The certificate is passed
 * in directly or loaded from a PFX file whose password is the SHA-512 hex digest of the supplied
 * key string. The key is read once in the constructor and reused by the byte overloads, which the
 * inherited string wrappers call. The stream operations throw NotImplementedException.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Common.Encryption
{
	public class ComponentCertificateDataProtector : BaseDataProtector
	{
		public const string ComponentEncryptionCertificateName = @"encryption.pfx";

		private RSA? ComponentPrivateKey { get; }

		/// <summary>
		/// Encryption and decryption must use the same padding. OAEP with SHA-512 limits each
		/// plaintext to the key size minus 130 bytes, for example 126 bytes for a 2048-bit key or
		/// 382 for a 4096-bit key.
		/// </summary>
		public static readonly RSAEncryptionPadding EncryptionPadding = RSAEncryptionPadding.OaepSHA512;

		public ComponentCertificateDataProtector(string purpose, string path, string keyEncryptionKeySecured, ILogWrapper log)
			: this(purpose, ReadCertificateFile(path, keyEncryptionKeySecured), log)
		{ }

		public ComponentCertificateDataProtector(string purpose, X509Certificate2 componentEncryptionCert, ILogWrapper log)
			: base(purpose, null, log)
		{
			ComponentPrivateKey = componentEncryptionCert.GetRSAPrivateKey();
			// A certificate without a private key is rejected here, so later calls can dereference
			// ComponentPrivateKey. An expired certificate only logs a warning and is still used.
			if (ComponentPrivateKey is null)
				throw new FileNotFoundException("Component encryption certificate for component does not have a private key");
			// verify the certificate hasn't expired
			if (componentEncryptionCert.NotAfter.ToUniversalTime() < DateTime.UtcNow)
				Log.Warn($"Component encryption certificate has expired");
		}

		private static X509Certificate2 ReadCertificateFile(string path, string keyEncryptionKeySecured)
		{
			if (!File.Exists(path))
				throw new FileNotFoundException("Component encryption certificate has not been created");
			if (string.IsNullOrWhiteSpace(keyEncryptionKeySecured))
				throw new ArgumentNullException(nameof(keyEncryptionKeySecured), "Component does not have a key encryption key");

			// The PFX password is not the given string itself but its lowercase hex SHA-512
			// digest, which is 128 characters long.
			var keyEncryptionKeyHash = HashHelper.ComputeSha512Hash(keyEncryptionKeySecured);
			return new X509Certificate2(path, keyEncryptionKeyHash);
		}

		public override byte[]? Encrypt(byte[]? clearBytes)
		{
			if (clearBytes is null) return null;
			// Null maps to null and an empty array to an empty array without touching the key, so
			// empty input also comes back unchanged from Decrypt.
			if (clearBytes.Length == 0) return [];

			return ComponentPrivateKey!.Encrypt(clearBytes, EncryptionPadding);
		}

		public override Task<Stream> EncryptToStreamAsync(Stream protectedStream)
		{
			throw new NotImplementedException("Encrypting RSA to stream is not supported");
		}

		public override byte[]? Decrypt(byte[]? encryptedBytes)
		{
			if (encryptedBytes is null) return null;
			if (encryptedBytes.Length == 0) return [];

			return ComponentPrivateKey!.Decrypt(encryptedBytes, EncryptionPadding);
		}

		public override Task<Stream> DecryptFromStreamAsync(Stream protectedStream)
		{
			throw new NotImplementedException("Decrypting RSA from stream is not supported");
		}
	}
}
