using System.Security.Cryptography;

namespace Dratavo.Cryptography;

/// <summary>
/// RNG Algorithm Factory.
/// </summary>
public static class RngAlgorithmFactory
{
    /// <summary>
    /// Creates the RNG.
    /// </summary>
    /// <returns>The RNG.</returns>
    public static RandomNumberGenerator Create()
    {
        // Returns a cryptographically strong generator; the caller owns and disposes it.
        return RandomNumberGenerator.Create();
    }
}
