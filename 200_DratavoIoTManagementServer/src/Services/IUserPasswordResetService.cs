/*
 * Declares the password reset flow in three asynchronous steps: requesting a reset link by user
 * name, confirming the link from a JWE token, and resetting the password with that token and a new
 * password.
 */
using System.Diagnostics.CodeAnalysis;

using Dratavo.IoT.ManagementServer.Database;
using Dratavo.IoT.ManagementServer.DataStructures.Settings;
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.ManagementServer.Services;

public interface IUserPasswordResetService
{
    Task RequestPasswordResetLinkAsync(ApplicationDbContext dbContext, string userName);
    Task<string> ConfirmPasswordResetLinkAsync(ApplicationDbContext dbContext, string jweToken);
    Task ResetPasswordAsync(ApplicationDbContext dbContext, string jweToken, string newPassword);
    
    /// <summary>
    /// The NotNullWhen(false) attributes tell nullable analysis that errorCode, description and
    /// propName are set whenever the method returns false, so callers can read them after a failed
    /// validation without null checks.
    /// </summary>
    bool ValidateConfiguration(AccessControlPolicyConfig config, [NotNullWhen(false)] out ErrorCode? errorCode, [NotNullWhen(false)] out string description, [NotNullWhen(false)] out string propName);
}
