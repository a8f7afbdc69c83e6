using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.WebEntities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services
{
    /// <summary>
    /// Service interface for handling user password reset functionality.
    /// </summary>
    public interface IUserPasswordResetService
    {
        /// <summary>
        /// Handles the complete password reset request flow including user validation,
        /// policy checks, email construction, and force password change.
        /// </summary>
        /// <param name="dbContext">Database context for write operations</param>
        /// <param name="userName">Username requesting password reset</param>
        /// <returns>Task representing the async operation</returns>
        Task RequestPasswordResetLinkAsync(ApplicationDbContext dbContext, string userName);

        /// <summary>
        /// Validates and confirms a password reset link by decrypting the JWE token
        /// and validating the reset nonce.
        /// </summary>
        /// <param name="dbContext">Database context for write operations</param>
        /// <param name="jweToken">JWE encrypted reset token</param>
        /// <returns>User login name if valid</returns>
        /// <exception cref="InvalidOperationException">Thrown when token is invalid or policy disabled</exception>
        Task<string> ConfirmPasswordResetLinkAsync(ApplicationDbContext dbContext, string jweToken);

        /// <summary>
        /// Resets a user's password using a valid JWE reset token.
        /// Handles complete validation, password history checks, and user updates.
        /// </summary>
        /// <param name="dbContext">Database context for write operations</param>
        /// <param name="jweToken">JWE encrypted reset token</param>
        /// <param name="newPassword">New password to set</param>
        /// <returns>Task representing the async operation</returns>
        Task ResetPasswordAsync(ApplicationDbContext dbContext, string jweToken, string newPassword);

        /// <summary>
        /// Validates the configuration is ready for password reset policy.
        /// </summary>
        /// <param name="config">The AccessControlPolicyConfig to validate</param>
        /// <param name="errorCode">Output parameter for error code if validation fails</param>
        /// <param name="description">Output parameter for error description if validation fails</param>
        /// <param name="propName">Output parameter for property name if validation fails</param>
        /// <returns>True if configuration is valid, false otherwise with error details</returns>
        bool ValidateConfiguration(AccessControlPolicyConfig config, [NotNullWhen(false)] out ErrorCode? errorCode, [NotNullWhen(false)] out string description, [NotNullWhen(false)] out string propName);
    }
}
