namespace Dratavo.SensitiveDataProtection
{
    /// <summary>
    /// This service provides functionality to generate random passwords.
    /// </summary>
    public interface IRandomPasswordGeneratorService
    {
        /// <summary>
        /// This method generates random password.
        /// </summary>
        string GenerateRandomPassword();
    }
}
