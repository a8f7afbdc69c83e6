using System;
using System.Security.Cryptography;

namespace Dratavo.Cryptography.Encryption
{
	/// <summary>
	/// AES-GCM encryption of a payload with a caller-held key (16, 24 or 32 bytes). The output is
	/// nonce (12 bytes) | tag (16 bytes) | ciphertext; Decrypt rejects any altered byte or wrong key.
	/// </summary>
	public static class AuthenticatedEncryption
	{
		private const int NonceSize = 12;
		private const int TagSize = 16;

		public static byte[] Encrypt(byte[] key, byte[] plainText)
		{
			if (plainText == null)
			{
				throw new ArgumentNullException(nameof(plainText));
			}

			var nonce = RandomNumberGenerator.GetBytes(NonceSize);
			var output = new byte[NonceSize + TagSize + plainText.Length];
			using (var aes = new AesGcm(key, TagSize))
			{
				aes.Encrypt(nonce, plainText, output.AsSpan(NonceSize + TagSize), output.AsSpan(NonceSize, TagSize));
			}

			nonce.CopyTo(output, 0);
			return output;
		}

		public static byte[] Decrypt(byte[] key, byte[] cipherText)
		{
			if (cipherText == null || cipherText.Length < NonceSize + TagSize)
			{
				throw new CryptographicException("The encrypted data is too short.");
			}

			var plainText = new byte[cipherText.Length - NonceSize - TagSize];
			using (var aes = new AesGcm(key, TagSize))
			{
				aes.Decrypt(cipherText.AsSpan(0, NonceSize), cipherText.AsSpan(NonceSize + TagSize), cipherText.AsSpan(NonceSize, TagSize), plainText);
			}

			return plainText;
		}
	}
}
