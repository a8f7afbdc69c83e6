/*
 * Runs a three-step self-service password reset for users whose Source is Local. A request emails
 * a link carrying a token, a confirmation swaps that token for a confirmed one, and a reset sets
 * the new password. Every step first calls CheckPasswordResetSettings, which refuses requests that
 * carry a context user id, invalid settings or disabled email. Each token is minted twice from one
 * TokenData, differing only in IsExternal: the copy with IsExternal false is stored on the
 * SecurityUser row and the other goes to the client. Confirmation replaces the stored copy and
 * reset clears it, so the steps must run in order.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;
using System.Web;
using Microsoft.EntityFrameworkCore;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Database.Helpers;
using Dratavo.Connect.ManagementServer.Services.Messaging;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Implements <see cref="IUserPasswordResetService" />
/// </summary>
public class UserPasswordResetService : IUserPasswordResetService
{
    private static readonly ILogWrapper Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType).Wrap();

    /// <summary>
    /// Placeholders substituted into the configured email template by PrepareEmailBody;
    /// ValidateConfiguration refuses a template without the link placeholder.
    /// </summary>
    private const string UserNameMacro = "%USER_NAME%";
    private const string ExpirationMinutesMacro = "%EXPIRATION_MINUTES%";
    private const string ResetPasswordLinkMacro = "%RESET_PASSWORD_LINK%";
    /// <summary>
    /// Subject name given to CreateJwt for every token this class creates.
    /// </summary>
    private const string SubjectName = "ResetPassword";

    /// <summary>
    /// Constructor
    /// </summary>
    public UserPasswordResetService(IJwtService jwtService, IEmailService emailService,
        ISecurityService securityService, ISettingsDatabaseService settingsDatabaseService,
        IAuditLoggingService auditLoggingService, IUserRolesFilteringHelper userRolesFilteringHelper)
    {
        JwtService = jwtService;
        EmailService = emailService;
        SecurityService = securityService;
        SettingsDatabaseService = settingsDatabaseService;
        AuditLoggingService = auditLoggingService;
        UserRolesFilteringHelper = userRolesFilteringHelper;
    }

    private IJwtService JwtService { get; }
    private IEmailService EmailService { get; }
    private ISecurityService SecurityService { get; }
    private ISettingsDatabaseService SettingsDatabaseService { get; }
    private IAuditLoggingService AuditLoggingService { get; }
    private IUserRolesFilteringHelper UserRolesFilteringHelper { get; }

    /// <inheritdoc/>
    public async Task RequestPasswordResetLinkAsync(
        ApplicationDbContext dbContext,
        string userName)
    {
        // A null or empty name fails before any settings or database access.
        if (string.IsNullOrEmpty(userName))
        {
            throw new InvalidArgumentException(ErrorCode.UserNullOrEmptyInputUserUserName,
                nameof(userName));
        }

        // Settings are checked before the user lookup, so a disabled feature throws even for an
        // unknown name.
        var config = CheckPasswordResetSettings(dbContext);

        // Only enabled, not locked out, local users with an email can match; SingleOrDefaultAsync
        // throws if more than one row matches the name.
        var user = await dbContext.SecurityUsers
            .SingleOrDefaultAsync(su =>
                su.Source == nameof(IDPSource.Local) &&
                su.IsEnabled &&
                !su.IsLockedOut &&
                su.UserName == userName &&
                !string.IsNullOrEmpty(su.Email));

        // An unknown name only logs a warning and returns normally, so the caller gets the same
        // outcome whether or not the user exists.
        if (user is not null)
        {
            // While an unconfirmed stored token is still valid, repeated requests send no new
            // email and keep the existing token.
            if (await IsValidTokenAlreadyPresentAsync(user, JwtService) == false)
            {
                // Both tokens share this Id and CreatedAt. The emailed one keeps IsExternal true,
                // and the stored one is flipped to false, so CompareWithLocalTokenAsync can match
                // them by value after setting IsExternal back to true.
                var localTokenData = new TokenData(
                    Id: Guid.NewGuid(),
                    IsConfirmed: false,
                    IsExternal: true,
                    UserName: user.UserName,
                    UserId: user.Id,
                    CreatedAt: DateTime.UtcNow);
                // Example: created at 10:00 with a timeout of 15 gives an expiry of 10:15 for both
                // tokens.
                var localTokenExpiration =
                    localTokenData.CreatedAt.AddMinutes(config.LocalPasswordResetTokenTimeoutMinutes);
                var localJweToken = CreateJweToken(localTokenData with {IsExternal = false}, localTokenExpiration);
                var dbJweToken = localJweToken;
                var externalJweToken = CreateJweToken(localTokenData, localTokenExpiration);

                // The link is built only from the external token; the stored copy never leaves the
                // server.
                var (emailBody, emailFragment) = PrepareEmailBody(config, user, externalJweToken);

                // The email is sent before the token is stored. If sending throws, the row keeps
                // whatever token it had before.
                await EmailService.SendHtmlEmailSynchronouslyAsync(
                    [user.Email],
                    config.LocalPasswordResetLinkEmailSubject,
                    emailBody,
                    emailFragment,
                    new Dictionary<string, Stream>());

                // ExecuteUpdateAsync writes straight to the database without SaveChanges and
                // without updating the tracked user entity.
                await dbContext.SecurityUsers
                    .Where(su => su.Id == user.Id)
                    .ExecuteUpdateAsync(s =>
                        s.SetProperty(u => u.PasswordResetJweToken, _ => dbJweToken));

                AuditLoggingService.UserPasswordResetRequested(user.Id, user.UserName);
            }
            else
            {
                Log.Warn($"User password reset request: A valid request token is already present for user:{user.Id}:{user.UserName}.");
            }
        }
        else
        {
            Log.Warn($"User password reset request: Could not find an appropriate user by user name: {userName}");
        }
    }

    /// <inheritdoc/>
    public async Task<string> ConfirmPasswordResetLinkAsync(
        ApplicationDbContext dbContext,
        string jweToken)
    {
        var config = CheckPasswordResetSettings(dbContext);
        var logPrefix = "User password reset confirmation";

        // The returned data is decoded from the stored copy, so IsExternal is false here.
        var (tokenData, user) = await CompareWithLocalTokenAsync(dbContext, jweToken, logPrefix);

        // An already confirmed token cannot be confirmed again, so the emailed link works for one
        // confirmation only.
        if (tokenData.IsConfirmed)
        {
            Log.Warn($"{logPrefix}: provided token has already been confirmed for user:{user.Id}:{user.UserName}");
            throw new InvalidStateException(ErrorCode.SecurityUserPasswordResetLinkInvalid);
        }

        // Update created time
        tokenData = tokenData with
        {
            IsConfirmed = true,
            CreatedAt = DateTime.UtcNow
        };

        // Confirmation restarts the timeout: confirming at 10:12 with 15 minutes gives 10:27. The
        // new CreatedAt also becomes the reference for the last-login and last-password-change
        // checks during reset.
        var expiration = tokenData.CreatedAt.AddMinutes(config.LocalPasswordResetTokenTimeoutMinutes);
        var confirmedLocalJweToken = CreateJweToken(tokenData, expiration);
        // The client copy differs from the stored one only in IsExternal, matching the pairing
        // CompareWithLocalTokenAsync expects.
        var confirmedClientJweToken = CreateJweToken(tokenData with {IsExternal = true}, expiration);

        // Mark token as confirmed
        await dbContext.SecurityUsers
            .Where(su => su.Id == user.Id)
            .ExecuteUpdateAsync(s =>
                s.SetProperty(u => u.PasswordResetJweToken, _ => confirmedLocalJweToken));

        AuditLoggingService.UserPasswordResetConfirmed(user.Id, user.UserName);

        // After this update, the emailed unconfirmed token no longer equals the stored copy,
        // because IsConfirmed and CreatedAt changed. Only this returned token can be used for
        // ResetPasswordAsync.
        return confirmedClientJweToken;
    }

    /// <inheritdoc/>
    public async Task ResetPasswordAsync(
        ApplicationDbContext dbContext,
        string jweToken,
        string newPassword)
    {
        var config = CheckPasswordResetSettings(dbContext);
        var logPrefix = "User password reset";

        var (tokenData, user) = await CompareWithLocalTokenAsync(dbContext, jweToken, logPrefix);

        // The emailed token cannot be used to reset directly; it must first pass through
        // confirmation.
        if (!tokenData.IsConfirmed)
        {
            Log.Warn($"{logPrefix}: provided token is not confirmed for user:{user.Id}:{user.UserName}");
            throw new InvalidStateException(ErrorCode.SecurityUserPasswordResetLinkInvalid);
        }

        // The password is changed before the token is cleared. If ResetPassword throws, the stored
        // token remains and the call can be repeated until it expires.
        await SecurityService.ResetPassword(
            context: dbContext,
            userId: user.Id,
            newPassword: newPassword);

        // With the stored copy cleared, CompareWithLocalTokenAsync rejects any later use of the
        // same token.
        await dbContext.SecurityUsers
            .Where(su => su.Id == user.Id)
            .ExecuteUpdateAsync(s =>
                s.SetProperty(u => u.PasswordResetJweToken, _ => null));

        AuditLoggingService.UserPasswordReset(user.Id, user.UserName);
    }

    /// <inheritdoc />
    public bool ValidateConfiguration(
        AccessControlPolicyConfig config,
        [NotNullWhen(false)] out ErrorCode? errorCode,
        [NotNullWhen(false)] out string? description,
        [NotNullWhen(false)] out string? propName)
    {
        // All outputs stay null on success, which the NotNullWhen(false) attributes declare.
        errorCode = null;
        description = null;
        propName = null;

        // A disabled feature counts as valid without checking other fields;
        // CheckPasswordResetSettings then rejects it separately.
        if (!config.EnableLocalPasswordReset)
        {
            return true;
        }

        // The timeout must be between 1 and 60 minutes inclusive.
        if (config.LocalPasswordResetTokenTimeoutMinutes < 1 || config.LocalPasswordResetTokenTimeoutMinutes > 60)
        {
            errorCode = ErrorCode.SettingInvalidLocalPasswordResetTokenTimeoutMinutes;
            description = "Reset token timeout should be in the range between 1 and 60 minutes.";
            propName = nameof(config.LocalPasswordResetTokenTimeoutMinutes);
            return false;
        }

        if (string.IsNullOrEmpty(config.LocalPasswordResetLinkHost))
        {
            errorCode = ErrorCode.SettingInvalidLocalPasswordResetLinkHost;
            description = "Reset link host is not specified in the current access control policy config.";
            propName = nameof(config.LocalPasswordResetLinkHost);
            return false;
        }

        // The host may carry an optional port after one colon. For "name:8443" the host part must
        // be recognised by Uri.CheckHostName and the port must be 1 to 65535. "name:0", "name:+80"
        // (not all digits) and "a:b:c" (three parts) are rejected.
        var hostParts = config.LocalPasswordResetLinkHost.Split(':');
        if (hostParts.Length < 1 || hostParts.Length > 2 ||
            Uri.CheckHostName(hostParts[0]) == UriHostNameType.Unknown ||
            (hostParts.Length > 1 && (!hostParts[1].All(char.IsDigit) ||
                                      !int.TryParse(hostParts[1], out var port) ||
                                      port < 1 || port > 65535)))
        {
            errorCode = ErrorCode.SettingInvalidLocalPasswordResetLinkHost;
            description = "Reset link host is invalid in the current access control policy config.";
            propName = nameof(config.LocalPasswordResetLinkHost);
            return false;
        }

        if (string.IsNullOrEmpty(config.LocalPasswordResetLinkEmailSubject))
        {
            errorCode = ErrorCode.SettingInvalidLocalPasswordResetEmailSubject;
            description = "Reset link email subject is not specified in the current access control policy config.";
            propName = nameof(config.LocalPasswordResetLinkEmailSubject);
            return false;
        }

        // The subject must be 1 to 255 characters long.
        if (config.LocalPasswordResetLinkEmailSubject.Length > 255)
        {
            errorCode = ErrorCode.SettingInvalidLocalPasswordResetEmailSubject;
            description = "Reset link email subject specified in the current access control policy config is too long.";
            propName = nameof(config.LocalPasswordResetLinkEmailSubject);
            return false;
        }

        if (string.IsNullOrEmpty(config.LocalPasswordResetLinkEmailTemplate))
        {
            errorCode = ErrorCode.SettingInvalidLocalPasswordResetEmailTemplate;
            description = "Reset link email template is not specified in the current access control policy config.";
            propName = nameof(config.LocalPasswordResetLinkEmailTemplate);
            return false;
        }

        // The template is limited to 1000 characters before any placeholder is substituted.
        if (config.LocalPasswordResetLinkEmailTemplate.Length > 1000)
        {
            errorCode = ErrorCode.SettingInvalidLocalPasswordResetEmailTemplate;
            description =
                "Reset link email template specified in the current access control policy config is too long.";
            propName = nameof(config.LocalPasswordResetLinkEmailTemplate);
            return false;
        }

        // Without the link placeholder, PrepareEmailBody would produce an email with no reset
        // link.
        if (!config.LocalPasswordResetLinkEmailTemplate.Contains(ResetPasswordLinkMacro))
        {
            errorCode = ErrorCode.SettingInvalidLocalPasswordResetEmailTemplate;
            description = "Reset link email template is not specified in the current access control policy config.";
            propName = nameof(config.LocalPasswordResetLinkEmailTemplate);
            return false;
        }

        return true;
    }

    private AccessControlPolicyConfig CheckPasswordResetSettings(ApplicationDbContext dbContext)
    {
        // A request that already carries a context user id is refused before the settings are
        // loaded.
        if (UserRolesFilteringHelper.ContextUserId.HasValue)
        {
            Log.Warn($"Already logged in user:{UserRolesFilteringHelper.ContextUserId} opened a password reset link");
            throw new InvalidStateException(ErrorCode.UserPasswordResetConfirmationLinkInvalid);
        }

        var config =
            SettingsDatabaseService.FindSettingByName<AccessControlPolicyConfig>(dbContext,
                AccessControlPolicyConfig.DbSettingName);

        // The detailed reason is only logged; callers get the same generic error code for every
        // invalid setting.
        if (!ValidateConfiguration(config, out _, out var description, out _))
        {
            Log.Error(description);
            throw new InvalidStateException(ErrorCode.UserPasswordResetConfirmationLinkInvalid);
        }

        // This is reached when the feature is disabled, because ValidateConfiguration returns true
        // in that case. It also rejects when email is not enabled.
        if (config is not {EnableLocalPasswordReset: true} || !EmailService.IsEmailConfigEnabled(dbContext))
        {
            throw new InvalidStateException(ErrorCode.UserPasswordResetConfirmationLinkInvalid);
        }

        return config;
    }

    /// <summary>
    /// Checks run in order: the client token, a user matching both Id and UserName from its claims,
    /// the stored copy, value equality of the two, then freshness against the last password change
    /// and login. Every failure throws the same error code, so the client cannot tell which check
    /// failed.
    /// </summary>
    private async Task<(TokenData tokenData, SecurityUser user)> CompareWithLocalTokenAsync(
        ApplicationDbContext dbContext,
        string externalJweToken,
        string logPrefix)

    {
        // Read external (client) token
        var clientTokenValidation = await JwtService.ReadGenericJwtAsync(externalJweToken, true);
        if (!clientTokenValidation.IsValid)
        {
            Log.Warn($"{logPrefix}: client jwe token is invalid - {clientTokenValidation.Exception?.Message}");
            throw new InvalidStateException(ErrorCode.SecurityUserPasswordResetLinkInvalid);
        }

        // The claims are decoded only after the token reads as valid; Decode throws if the Id
        // claim is missing or not a Guid.
        var externalTokenData = TokenData.Decode(clientTokenValidation.Claims);

        var user = await dbContext.SecurityUsers
            .SingleOrDefaultAsync(su =>
                su.Id == externalTokenData.UserId && su.UserName == externalTokenData.UserName);

        if (user is null)
        {
            Log.Warn($"{logPrefix}: Could not find user with identity ({externalTokenData.UserId}, {externalTokenData.UserName}) specified in PRT");
            throw new InvalidStateException(ErrorCode.SecurityUserPasswordResetLinkInvalid);
        }

        // The stored copy is empty when no reset was requested or after a completed reset.
        if (string.IsNullOrEmpty(user.PasswordResetJweToken))
        {
            Log.Warn($"{logPrefix}: Could not find PRT copy for user:{user.Id}:{user.UserName}");
            throw new InvalidStateException(ErrorCode.SecurityUserPasswordResetLinkInvalid);
        }

        // Read local token
        var jweTokenValidation = await JwtService.ReadGenericJwtAsync(user.PasswordResetJweToken, true);
        if (!jweTokenValidation.IsValid)
        {
            Log.Warn($"{logPrefix}: local jwe token is invalid for user:{user.Id}:{user.UserName} - {jweTokenValidation.Exception?.Message}");
            throw new InvalidStateException(ErrorCode.SecurityUserPasswordResetLinkInvalid);
        }

        // Record equality compares all six fields. A token from an earlier request differs in Id,
        // and a token used after confirmation differs in IsConfirmed and CreatedAt.
        var tokenData = TokenData.Decode(jweTokenValidation.Claims);

        // Compare and verify consistency
        if (!externalTokenData.Equals(tokenData with {IsExternal = true}))
        {
            Log.Warn($"{logPrefix}: local and external tokens do not match {tokenData} vs {externalTokenData} user:{user.Id}:{user.UserName}");
            throw new InvalidStateException(ErrorCode.SecurityUserPasswordResetLinkInvalid);
        }

        // A password change after the token was created invalidates it.
        if (tokenData.CreatedAt < user.LastPasswordChange)
        {
            Log.Warn(
                $"{logPrefix}: the PRT creation date {tokenData.CreatedAt} is older than the last password change date {user.LastPasswordChange} for user:{user.Id}:{user.UserName}");
            throw new InvalidStateException(ErrorCode.SecurityUserPasswordResetLinkInvalid);
        }

        // Likewise a login after creation invalidates it. For example, with a token created at
        // 10:00, a login at 10:05 makes the link fail.
        if (tokenData.CreatedAt < user.LastLogin)
        {
            Log.Warn(
                $"{logPrefix}: the PRT creation date {tokenData.CreatedAt} is older than the last login date {user.LastLogin} for user:{user.Id}:{user.UserName}");
            throw new InvalidStateException(ErrorCode.SecurityUserPasswordResetLinkInvalid);
        }

        return (tokenData, user);
    }

    /// <summary>
    /// All tokens use the same subject; only the claims and the expiry vary per call.
    /// </summary>
    private string CreateJweToken(TokenData tokenData, DateTime expiration)
    {
        return JwtService.CreateJwt(
            tokenData.Encode(),
            SubjectName,
            expiration,
            true);
    }

    /// <summary>
    /// Returns a plain body with the raw link and an HTML fragment with an anchor, both from the
    /// same template.
    /// </summary>
    private static (string emailBody, string emailFragment) PrepareEmailBody(
        AccessControlPolicyConfig config,
        SecurityUser user,
        string token)
    {
        var uriHost = new Uri("https://" + config.LocalPasswordResetLinkHost);
        var uri = new Uri(uriHost, "Connect/#/reset-password?password_reset_token=" + HttpUtility.UrlEncode(token));


        // The name and expiry are substituted once here, and both outputs are built from this
        // text.
        StringBuilder emailBodyBuilder = new StringBuilder(config.LocalPasswordResetLinkEmailTemplate);
        emailBodyBuilder
            .Replace(UserNameMacro, user.FullName)
            .Replace(ExpirationMinutesMacro, config.LocalPasswordResetTokenTimeoutMinutes.ToString());

        var emailBody = emailBodyBuilder.ToString().Replace(ResetPasswordLinkMacro, uri.ToString());
        
        // The text is HTML-encoded before the link placeholder is replaced. The placeholder
        // survives encoding unchanged, so the anchor tag is inserted unescaped while the user's
        // full name is escaped. "\r\n" becomes a single <br/>.
        StringBuilder emailFragmentBuilder = new StringBuilder(HttpUtility.HtmlEncode(emailBodyBuilder.ToString()));
        emailFragmentBuilder
            .Replace("\r", "")
            .Replace("\n", "<br/>")
            .Replace(ResetPasswordLinkMacro, $"<a href=\"{uri}\">Reset password link</a>");
        var emailFragment = emailFragmentBuilder.ToString();
        
        return (emailBody, emailFragment);
    }

    /// <summary>
    /// Returns true only when the stored token reads as valid, is unconfirmed and carries this
    /// user's id. A confirmed or expired stored token lets a new request overwrite it.
    /// </summary>
    internal static async Task<bool> IsValidTokenAlreadyPresentAsync(SecurityUser securityUser, IJwtService jwtService)
    {
        var validTokenIsAlreadyPresent = false;
        if (!string.IsNullOrEmpty(securityUser.PasswordResetJweToken))
        {
            // Read local token
            var localTokenValidation = await jwtService.ReadGenericJwtAsync(securityUser.PasswordResetJweToken, true);
            //If its valid and not confirmed and token user id matches security user id
            if (localTokenValidation.IsValid && TokenData.Decode(localTokenValidation.Claims) is
                {IsConfirmed: false} localTokenData &&
                localTokenData.UserId == securityUser.Id)
            {
                validTokenIsAlreadyPresent = true;
            }
        }

        return validTokenIsAlreadyPresent;
    }

    /// <summary>
    /// Claims payload shared by the stored and client tokens; its value equality drives the match
    /// in CompareWithLocalTokenAsync.
    /// </summary>
    private record TokenData(
        Guid Id,
        bool IsConfirmed,
        bool IsExternal,
        string UserName,
        int UserId,
        DateTime CreatedAt)
    {
        /// <summary>
        /// The literal keys must match the nameof keys used by Encode; renaming a property without
        /// updating these keys breaks decoding. A null Id becomes an empty string, which Guid.Parse
        /// rejects.
        /// </summary>
        public static TokenData Decode(IDictionary<string, object> data)
        {
            return new TokenData(
                Guid.Parse(data["Id"]?.ToString() ?? string.Empty),
                Convert.ToBoolean(data["IsConfirmed"]),
                Convert.ToBoolean(data["IsExternal"]),
                data["UserName"]?.ToString(),
                Convert.ToInt32(data["UserId"]),
                Convert.ToDateTime(data["CreatedAt"]));
        }

        /// <summary>
        /// Keys are the property names, which Decode reads back by the same literal names.
        /// </summary>
        public IDictionary<string, object> Encode()
        {
            return new Dictionary<string, object>
            {
                {nameof(Id), Id},
                {nameof(IsConfirmed), IsConfirmed},
                {nameof(IsExternal), IsExternal},
                {nameof(UserName), UserName},
                {nameof(UserId), UserId},
                {nameof(CreatedAt), CreatedAt}
            };
        }
    }
}
