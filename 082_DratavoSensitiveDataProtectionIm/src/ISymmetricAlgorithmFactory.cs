/*
 * Builds a configured cipher; a null IV makes the shown implementations generate one.
 */
namespace Dratavo.SensitiveDataProtection.Implementation;

using System.Security.Cryptography;

internal interface ISymmetricAlgorithmFactory
{
    SymmetricAlgorithm Create(byte[] keyData, byte[] iv, CipherMode cipherMode, PaddingMode paddingMode);
}
