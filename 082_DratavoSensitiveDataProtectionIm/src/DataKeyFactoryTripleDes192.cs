/*
 * Generates a fresh random 192-bit TripleDES key and returns it as a TripleDes192 DataKey.
 */
namespace Dratavo.SensitiveDataProtection.Implementation;

using System.Security.Cryptography;
using global::Dratavo.SensitiveDataProtection.Model;

internal sealed class DataKeyFactoryTripleDes192 : IDataKeyFactory
{
    public DataKey Create()
    {
        using var alg = TripleDES.Create();

        // KeySize is in bits, so 24 bytes * 8 = 192.
        alg.KeySize = SensitiveDataProtectionConstants.KeySizeTripleDes192 * 8;
        alg.GenerateIV();
        alg.GenerateKey();

        return new DataKey
        {
            DataKeyAlgorithm = DataKeyAlgorithm.TripleDes192,
            KeyData = alg.Key
        };
    }
}
