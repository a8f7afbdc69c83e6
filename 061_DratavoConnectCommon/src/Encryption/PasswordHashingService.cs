using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;

using Konscious.Security.Cryptography;

using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;

namespace Dratavo.Connect.Common.Encryption
{
    /// <summary>
    /// Configuration for password hashing strategy. Maps to appsettings.json "passwordHashing" section.
    /// </summary>
    public class PasswordHashingConfig
    {
        /// <summary>
        /// An unrecognized strategy value only fails on first use, because GetStrategyParameters
        /// throws.
        /// </summary>
        [JsonPropertyName("strategy")]
        public Argon2idSecurityStrategy Strategy { get; set; } = Argon2idSecurityStrategy.Balanced;
    }

    /// <summary>
    /// Password hashing strategy using Argon2id with standard formatting string support.
    /// Supports reading legacy PBKDF2 hashes (ASP.NET Core Identity V3 Compatibility mode) via the built-in
    /// <see cref="PasswordHasher{TUser}"/> as a fallback, and automatically upgrading on successful password validation.
    /// By default, uses the pre-configured <see cref="Argon2idSecurityStrategy"/> for the current architecture.
    /// The configuration can be supplied at construction time to change the Argon2id hashing strategy between environments.
    ///
    /// Standard Argon2id Formatting String (RFC 9106):
    /// $argon2id$v=19$m=[MemorySize(KB)],t=[Iterations],p=[DegreeOfParallelism]$[base64 Salt][base64 Hash]
    /// Example:
    /// "$argon2id$v=19$m=47104,t=1,p=1$[16-byte base64 salt]$[32-byte base64 hash]"
    /// </summary>
    public sealed class PasswordHashingService : IPasswordHashingService
    {
        /// <summary>
        /// Only stored when hashing. Verification takes p from the stored string, and a difference
        /// in p never triggers a rehash.
        /// </summary>
        private const int DegreeOfParallelism = 1;
        private const int HashLength = 32;
        private const int SaltLength = 16;
        private const string Argon2idPrefix = "$argon2id$";

        /// <summary>
        /// Warning. IdentityV3Compatible is able to verify 'PBKDF2 with HMAC-SHA512, 128-bit salt, 256-bit subkey, 210000 iterations' but can only produce hashes with 10000 iterations' according to ASP.NET Core Identity V3
        /// </summary>
        private readonly PasswordHasher<object> LegacyHasher;

        private readonly Argon2idSecurityStrategy Strategy;

        public PasswordHashingService(PasswordHashingConfig config)
        {
            // A null config or strategy falls back to Balanced.
            Strategy = config?.Strategy ?? Argon2idSecurityStrategy.Balanced;
            // IdentityV3 mode is used only to verify PBKDF2 hashes. Every successful match is
            // reported as needing a rehash, so new hashes are always Argon2id.
            LegacyHasher = new PasswordHasher<object>(Options.Create(new PasswordHasherOptions { CompatibilityMode = PasswordHasherCompatibilityMode.IdentityV3 }));
        }

        /// <summary>
        /// Hashes the specified password using Argon2id and returns a standard Argon2id formatting string.
        /// </summary>
        /// <param name="password">The plain-text password to hash.</param>
        /// <returns>A self-describing Argon2id string encoding all parameters, salt, and hash.</returns>
        public string HashPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                // An empty string is rejected too, though it throws ArgumentNullException rather
                // than ArgumentException.
                throw new ArgumentNullException(nameof(password));
            }

            var (memorySize, iterations, degreeOfParallelism) = GetStrategyParameters();

            var salt = RandomNumberGenerator.GetBytes(SaltLength);

            // The password is converted with UTF-8. Changing the encoding would break verification
            // of every stored hash.
            using var argon2 = new Argon2id(Encoding.UTF8.GetBytes(password))
            {
                Salt = salt,
                MemorySize = memorySize,
                Iterations = iterations,
                DegreeOfParallelism = degreeOfParallelism
            };

            var hash = argon2.GetBytes(HashLength);

            // Standard Argon2id Formatting String:
            // $argon2id$v=19$m=[MemorySize],t=[Iterations],p=[Parallelism]$[Base64Salt]$[Base64Hash]
            return $"{Argon2idPrefix}v=19$m={memorySize},t={iterations},p={degreeOfParallelism}${Convert.ToBase64String(salt)}${Convert.ToBase64String(hash)}";
        }

        /// <summary>
        /// Verifies the specified password against the provided stored hash.
        /// </summary>
        /// <param name="password">The plain-text password candidate.</param>
        /// <param name="storedHash">The stored hash (supports standard Argon2id formatting string or legacy PBKDF2).</param>
        /// <returns>A <see cref="PasswordVerifyResult"/> indicating success, failure, and whether rehashing is needed.</returns>
        public PasswordVerifyResult Verify(string password, string storedHash)
        {
            // Empty inputs fail instead of throwing, unlike HashPassword.
            if (string.IsNullOrEmpty(password) || string.IsNullOrEmpty(storedHash))
            {
                return PasswordVerifyResult.Failed;
            }

            // The check is ordinal and case-sensitive. Anything without the exact prefix goes to
            // the PBKDF2 path.
            if (storedHash.StartsWith(Argon2idPrefix, StringComparison.Ordinal))
            {
                return VerifyArgon2id(password, storedHash);
            }

            try
            {
                // The user argument is null because the IdentityV3 hasher does not use it.
                var result = LegacyHasher.VerifyHashedPassword(null, storedHash, password);
                return result switch
                {
                    PasswordVerificationResult.Success => PasswordVerifyResult.SuccessRehashNeeded, // Always upgrade on successful login per security policy
                    PasswordVerificationResult.SuccessRehashNeeded => PasswordVerifyResult.SuccessRehashNeeded,
                    _ => PasswordVerifyResult.Failed
                };
            }
            catch (FormatException)
            {
                return PasswordVerifyResult.Failed;
            }
        }

        private PasswordVerifyResult VerifyArgon2id(string password, string storedHash)
        {
            try
            {
                // Parse standard Argon2id encoded string:
                // $argon2id$v=19$m=47104,t=1,p=1$Base64Salt$Base64Hash
                var parts = storedHash.Split('$');
                // The leading '$' produces an empty parts[0]. That is why a valid string splits
                // into exactly 6 parts, with parts[1] holding the algorithm.
                if (parts.Length != 6 || parts[1] != "argon2id")
                {
                    return PasswordVerifyResult.Failed;
                }

                var paramsPart = parts[3];
                var paramValues = paramsPart.Split(',');
                if (paramValues.Length != 3)
                {
                    return PasswordVerifyResult.Failed;
                }

                // Each value skips a two-character "x=" prefix without checking the letter. This
                // means the order m, t, p is required.
                if (!int.TryParse(paramValues[0].AsSpan(2), out var memorySize) ||
                    !int.TryParse(paramValues[1].AsSpan(2), out var iterations) ||
                    !int.TryParse(paramValues[2].AsSpan(2), out var degreeOfParallelism))
                {
                    return PasswordVerifyResult.Failed;
                }

                // The salt and hash lengths come from the stored string. A hash that is not 32
                // bytes fails the comparison below.
                var salt = Convert.FromBase64String(parts[4]);
                var expectedHash = Convert.FromBase64String(parts[5]);

                using var argon2 = new Argon2id(Encoding.UTF8.GetBytes(password))
                {
                    Salt = salt,
                    MemorySize = memorySize,
                    Iterations = iterations,
                    DegreeOfParallelism = degreeOfParallelism
                };

                var actualHash = argon2.GetBytes(HashLength);
                // Constant-time comparison keeps timing from showing how many bytes matched.
                // Arrays of different lengths just return false.
                if (!CryptographicOperations.FixedTimeEquals(actualHash, expectedHash))
                {
                    return PasswordVerifyResult.Failed;
                }

                var (modelMemory, modelIterations, _) = GetStrategyParameters();
                // Rehashing happens only when memory or iterations are weaker than the current
                // strategy. For example, a stored m=19456,t=2 under LowMemory (12288,3) needs a
                // rehash because of t.
                var needsRehash = memorySize < modelMemory || iterations < modelIterations;
                return needsRehash ? PasswordVerifyResult.SuccessRehashNeeded : PasswordVerifyResult.Success;
            }
            catch
            {
                return PasswordVerifyResult.Failed;
            }
        }

        /// <summary>
        /// Converts the <see cref="Argon2idSecurityStrategy"/> environment enum into Argon2id tuning parameters.
        /// </summary>
        private (int MemorySizeKb, int Iterations, int DegreeOfParallelism) GetStrategyParameters()
            => Strategy switch
            {
                Argon2idSecurityStrategy.HighMemory => (47104, 1, 1),
                Argon2idSecurityStrategy.Balanced => (19456, 2, 1),
                Argon2idSecurityStrategy.LowMemory => (12288, 3, 1),
                Argon2idSecurityStrategy.MemoryConstrained => (7168, 5, 1),
                _ => throw new ArgumentOutOfRangeException(nameof(Strategy), Strategy, "Unknown Argon2idSecurityStrategy.")
            };
    }
}
