/*
 * Defines the string and try-style layer shared by data protectors, while subclasses supply
 * byte-array and stream encryption. The string overloads turn text into UTF-8 bytes, call the byte
 * overload and return Base64; decryption reverses those steps. Failures in the string paths are
 * logged and returned as null. TryDecrypt reads that null as failure, and EnsureIsEncrypted relies
 * on TryDecrypt to decide whether text still needs encrypting.
 */
using Dratavo.Connect.Common.Logging;
using System.Runtime.CompilerServices;
using System.Text;

namespace Dratavo.Connect.Common.Encryption;

public abstract class BaseDataProtector(string purpose, byte[]? entropy, ILogWrapper log)
{
	protected readonly ILogWrapper Log = log!;
	protected byte[]? entropy = entropy;
	public string Purpose { get; set; } = purpose;

	public abstract byte[] Encrypt(byte[] plaintext);

	public abstract Task<Stream> EncryptToStreamAsync(Stream protectedStream);

	public abstract byte[] Decrypt(byte[] protectedData);

	public abstract Task<Stream> DecryptFromStreamAsync(Stream protectedStream);

	public virtual string? Encrypt(string? clearText)
	{
		if (clearText is null)
			return null;

		try
		{
			var plaintext = Encoding.UTF8.GetBytes(clearText);
			var protectedData = Encrypt(plaintext);

			return Convert.ToBase64String(protectedData);
		}
		catch (Exception e)
		{
			Log.Error($"Error occurred during encryption: {e.Message}");
			return null;
		}
	}

	public virtual string? Decrypt(string? encryptedText)
	{
		// An empty string round-trips as empty, while null or whitespace-only input returns null
		// because it cannot hold Base64 data.
		if (encryptedText == string.Empty)
			return string.Empty;
		if (string.IsNullOrWhiteSpace(encryptedText))
			return null;

		try
		{
			var protectedData = Convert.FromBase64String(encryptedText);
			var plaintext = Decrypt(protectedData);
			return Encoding.UTF8.GetString(plaintext);
		}
		catch (Exception e)
		{
			Log.Error($"Error occurred during decryption: {e.Message}");
			return null;
		}
	}

	public virtual bool TryDecrypt(string encryptedText, out string plaintext)
	{
		// Success is judged only by a non-null result, because the string Decrypt logs errors and
		// returns null instead of throwing.
		plaintext = Decrypt(encryptedText)!;
		return plaintext is not null;
	}

	public virtual bool TryDecrypt(byte[] encryptedBytes, out byte[] plaintext)
	{
		try
		{
			plaintext = Decrypt(encryptedBytes)!;
		}
		catch (Exception e)
		{
			Log.Error($"Error occurred during decryption: {e.Message}");
			plaintext = null!;
			return false;
		}
		return plaintext is not null;
	}

	public virtual string? EnsureIsEncrypted(string possiblyEncryptedText)
	{
		// Text that decrypts without error is returned unchanged; anything else is encrypted. For
		// example, an empty string decrypts to empty and comes back as is, while whitespace-only
		// text fails to decrypt and gets encrypted.
		if (TryDecrypt(possiblyEncryptedText, out _))
			return possiblyEncryptedText;

		return Encrypt(possiblyEncryptedText);
	}
}
