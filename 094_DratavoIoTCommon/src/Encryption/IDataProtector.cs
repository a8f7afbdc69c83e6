namespace Dratavo.IoT.Common.Encryption;

/// <summary>
/// Byte, string and stream forms exist, and only the stream forms are async.
/// </summary>
public interface IDataProtector
{
	/// <summary>
	/// Protects the specified user data.
	/// </summary>
	byte[] Encrypt(byte[] plaintext);

	/// <summary>
	/// Protects the stream data.
	/// </summary>
	Task<Stream> EncryptToStreamAsync(Stream protectedStream);

	/// <summary>
	/// Unprotects the specified data.
	/// </summary>
	byte[] Decrypt(byte[] protectedData);

	/// <summary>
	/// Unprotects the stream data.
	/// </summary>
	Task<Stream> DecryptFromStreamAsync(Stream protectedStream);

	string Encrypt(string clearText);

	string Decrypt(string encryptedText);

	/// <summary>
	/// The two TryDecrypt overloads differ only in string versus byte array input and output.
	/// </summary>
	bool TryDecrypt(string encryptedText, out string plaintext);

	bool TryDecrypt(byte[] encryptedBytes, out byte[] plaintext);

	string EnsureIsEncrypted(string possiblyEncryptedText);

}
