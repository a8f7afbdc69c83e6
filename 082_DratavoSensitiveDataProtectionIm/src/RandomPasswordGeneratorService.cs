/*
 * Generates 32-character passwords from letters, digits and punctuation. Each character is chosen
 * by one byte from a cryptographic random number generator.
 */
namespace Dratavo.SensitiveDataProtection.Implementation;

using System;
using System.Linq;
using System.Security.Cryptography;

internal sealed class RandomPasswordGeneratorService : IRandomPasswordGeneratorService
{
    private const string AlphanumericCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
    private const string SpecialCharacters = "!#$%&'()*+,-.:;?@[]^_`{|}~";
    private const string ExtendedCharactersSet = AlphanumericCharacters + SpecialCharacters;
    private const int DefaultPasswordLength = 32;
    private const int MaxPasswordLength = 2048;

    /// <summary>
    /// The set is built once on first use, with Distinct removing any repeats. With these constants
    /// it holds 62 alphanumerics plus 26 specials, 88 characters in all.
    /// </summary>
    private static readonly Lazy<char[]> DefaultCharSet = new(() => ExtendedCharactersSet.Distinct().ToArray());

    public string GenerateRandomPassword()
    {
        return GetRandomString(DefaultPasswordLength, DefaultCharSet.Value);
    }

    private static string GetRandomString(int length, char[] characterSet)
    {
        if (length <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(length));
        }

        if (length > MaxPasswordLength)
        {
            throw new ArgumentOutOfRangeException(nameof(length));
        }

        // Each character is picked by one byte, so the set must not exceed 255 entries.
        if (characterSet.Length > 255)
        {
            throw new ArgumentOutOfRangeException("Length");
        }

        var randomBytes = new byte[length];
        RandomNumberGenerator.Fill(randomBytes);
        var charSetLength = characterSet.Length;
        var charArray = new char[length];
        for (var index = 0; index < length; index++)
        {
            // The byte value modulo the set size gives the index. Example: byte 200 with 88
            // characters gives 200 % 88 = 24, which is 'Y'.
            charArray[index] = characterSet[randomBytes[index] % charSetLength];
        }

        return new string(charArray);
    }
}
