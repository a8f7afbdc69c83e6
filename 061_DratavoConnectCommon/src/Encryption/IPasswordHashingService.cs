namespace Dratavo.Connect.Common.Encryption;

/// <summary>
/// High-level password storage/verification used by auth and license activation flows.
/// </summary>
public interface IPasswordHashingService
{
    /// <summary>
    /// Generates a Modular Crypt Format hash for a plaintext password.
    /// Only accepts UTF-8 characters; non-compliant characters will be skipped.
    /// </summary>
    /// <param name="password">The plaintext password to hash.</param>
    /// <returns>An Argon2id MCF hash string suitable for persistence.</returns>
    string HashPassword(string password);

    /// <summary>
    /// Verifies a plaintext password against a stored hash.
    /// <para>
    /// Legacy formats (old FIPS-local PBKDF2, ASP.NET Identity PBKDF2, and SHA256)
    /// are verified and immediately re-saved as Argon2id.
    /// If unrecognised, returns an invalid result.
    /// </para>
    /// </summary>
    /// <param name="password">Plaintext candidate.</param>
    /// <param name="storedHash">The stored hash under verification.</param>
    /// <returns>
    /// <see cref="PasswordVerifyResult.Failed"/> if it doesn't match,
    /// <see cref="PasswordVerifyResult.Success"/> if it matches or
    /// <see cref="PasswordVerifyResult.SuccessRehashNeeded"/> if it verified using a compromised format that needs to be re-hashed.
    /// </returns>
    PasswordVerifyResult Verify(string password, string storedHash);
}

/// <summary>
/// Results of password verification.
/// </summary>
public enum PasswordVerifyResult
{
    /// <summary> The password failed verification. </summary>
    Failed,
    /// <summary> The password passed verification. </summary>
    Success,
    /// <summary> The password passed but an uncompliant storage algorithm was used. </summary>
    SuccessRehashNeeded
}
