/*
 * Encrypts and decrypts single configuration string values and exposes a config data protector.
 */
using Newtonsoft.Json.Linq;
using Dratavo.IoT.Common.Certificate;

namespace Dratavo.IoT.Common.Encryption;

public interface IConfigEncryptionUtility
{
	BaseDataProtector ConfigDataProtector { get; }

	string EncryptConfigValue(string unencryptedValue);

	string DecryptConfigValue(string encryptedValue);
}
