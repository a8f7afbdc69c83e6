/*
 * Parameters written in front of the encrypted data so that Decrypt can check them; each is stored
 * as a single byte.
 */
namespace Dratavo.SensitiveDataProtection.Implementation;

using System.Security.Cryptography;

internal class EncryptedDataHeader
{
    public EncryptedDataHeaderVersion Version { get; set; }

    public int IvLength { get; set; }

    public CipherMode CipherMode { get; set; }

    public PaddingMode PaddingMode { get; set; }
}
