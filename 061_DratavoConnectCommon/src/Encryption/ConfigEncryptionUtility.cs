/*
 * Builds an AES-based protector from a secured key and a certificate file found through local
 * settings. It uses that protector to encrypt and decrypt configuration values. A process-wide
 * instance is published through Initialize, and Instance stays null until that call.
 */
using System;
using System.Reflection;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Common.Encryption;

public class ConfigEncryptionUtility : IConfigEncryptionUtility
{
	private static readonly ILogWrapper Log =
			GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);

	public static IConfigEncryptionUtility Instance { get; private set; } = null!;

	public static void Initialize(IConfigEncryptionUtility instance)
	{
		Instance = instance;
	}

	public ConfigEncryptionUtility(string encryptionKeySecured, string encryptionCertificateFileName)
	{
		var encryptionCertificatePath = LocalSettings.Paths.GetCertificateFilePath(encryptionCertificateFileName);
		ConfigDataProtector = new NgAESDataProtector("decrypt app settings", encryptionKeySecured, encryptionCertificatePath,
			GlobalLogManager.CreateLogWrapper<NgAESDataProtector>()); //this memory was allocated for the object lifespan and only used to decrypt appsetting values.
	}

	public BaseDataProtector ConfigDataProtector { get; }

	public string? EncryptConfigValue(string unencryptedValue)
	{
		return ConfigDataProtector.Encrypt(unencryptedValue);
	}

	public string DecryptConfigValue(string encryptedValue)
	{
		// Null or empty values decrypt to empty without calling the protector. Any other value
		// that fails to decrypt is logged and thrown as an exception rather than returned as null.
		if (string.IsNullOrEmpty(encryptedValue)) return string.Empty;

		if (!ConfigDataProtector.TryDecrypt(encryptedValue, out var clearValue))
		{
			var errMsg = "Could not decrypt config value";
			Log.Error(errMsg);
			throw new Exception(errMsg);
		}

		return clearValue;
	}
}
