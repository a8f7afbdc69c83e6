/*
 * Switches the server between four authentication modes: the built-in identity setting, one SAML
 * identity provider, one LDAP directory, or none. ChangeAuthenticationOptionsAsync reads the
 * current state through GetAuthenticationOptionsAsyn and picks one target from the request. It
 * then calls a private helper that turns off the other two services before turning on the chosen
 * one. The three injected services hold the actual settings; this class only orders calls to them.
 * When a mode had been active before the change, it also asks the browser notification service to
 * log off users.
 */
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.Services.Ldap;
using Dratavo.Connect.ManagementServer.Services.Communication;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// The authentication settings service.
/// </summary>
public class AuthenticationOptionsService : IAuthenticationOptionsService
{
    private ILdapService ldapService;
    private ISAMLService samlService;
    private IIdentityService identityService;
    private IBrowserNotificationService browserNotificationService;

    /// <summary>
    /// Initializes a new instance of the <see cref="AuthenticationOptionsService" /> class.
    /// </summary>
    /// <param name="ldapService">The ldap service</param>
    /// <param name="samlService">The SAML service</param>
    /// <param name="identityService">The identity service</param>
    public AuthenticationOptionsService(ILdapService ldapService, ISAMLService samlService, IIdentityService identityService, IBrowserNotificationService browserNotificationService)
    {
        this.ldapService = ldapService;
        this.samlService = samlService;
        this.identityService = identityService;
        this.browserNotificationService = browserNotificationService;
    }

    /// <summary>
    /// Changes the authentication options for the target settings provider.
    /// </summary>     
    /// <param name="context">Database Context</param>        
    /// <param name="options">The options to enable</param>
    public async Task ChangeAuthenticationOptionsAsync(ApplicationDbContext context, AuthenticationOptionsView options)
    {
        // The state is captured before any change, so the log-off check at the end looks at what
        // was active before this call, not at the new setting.
        var activeProvider = await this.GetAuthenticationOptionsAsyn(context);

        // Branches are tried in priority order, so the built-in identity wins even if a provider
        // or directory is also requested; for example, a request with DratavoIdentity.Enabled and
        // DratavoConnect.DirectoriesEnabled both true activates only the identity setting.
        if (options.DratavoIdentity != null && options.DratavoIdentity.Enabled)
        {
            await this.ActivateDratavoIdentityAsync(context);
        }
        else if (options.IdentityProvider != null && options.IdentityProvider.Enabled && options.IdentityProvider.IdentityProviderId != null)
        {
            await this.ActivateIdentityProviderAsync(context, (int)options.IdentityProvider.IdentityProviderId);
        }
        else if (options.DratavoConnect != null)
        {
            if (options.DratavoConnect.DirectoriesEnabled && options.DratavoConnect.DirectoryId != null)
            {
                await this.ActivateLdapAsync(context, (int)options.DratavoConnect.DirectoryId);
            }
            else
            {
                // DratavoConnect present without both DirectoriesEnabled and a DirectoryId means
                // every mode is turned off.
                await this.DeactivateAllAsync(context);
            }
        }

        // Users are logged off whenever any mode was active before the change, including when the
        // same mode is selected again.
        if (activeProvider?.DratavoConnect?.DirectoriesEnabled == true || activeProvider?.DratavoIdentity?.Enabled == true
            || activeProvider?.IdentityProvider?.Enabled == true)
        {
            this.LogOffNotLocalUsers();
        }
    }

    /// <summary>
    /// Gets the authentication options from the database. <see cref="AuthenticationOptionsView"/>
    /// </summary>
    /// <param name="context">Database Context</param>  
    /// <returns>Authentication options</returns>
    public async Task<AuthenticationOptionsView> GetAuthenticationOptionsAsyn(ApplicationDbContext context)
    {
        AuthenticationOptionsView options = new AuthenticationOptionsView();

        // The result of GetAsync with a null id is taken as the currently active directory, and
        // its Id fills DirectoryId.
        var activeDirectory = await this.ldapService.ConfigurationManager.GetAsync(context, null);
        if (activeDirectory != null)
        {
            options.DratavoConnect.DirectoriesEnabled = true;
            options.DratavoConnect.DirectoryId = activeDirectory.Id;
        }

        var activeIdentityProvider = await this.samlService.GetEnabledSamlSettingsAsync(context, false);
        if (activeIdentityProvider != null)
        {
            options.IdentityProvider.Enabled = true;
            options.IdentityProvider.IdentityProviderId = activeIdentityProvider.Id;
        }

        var activeDratavoIdentity = await this.identityService.GetSettingsAsync(context);
        // Identity settings that exist but are disabled leave DratavoIdentity.Enabled at its
        // default.
        if (activeDratavoIdentity != null && activeDratavoIdentity.Enabled)
        {
            options.DratavoIdentity.Enabled = true;
        }

        return options;
    }

    private async Task ActivateDratavoIdentityAsync(ApplicationDbContext context)
    {
        await this.ldapService.DeactivateDirectoryConnectionAsync(context);
        await this.samlService.DisableCurrentSamlSettingsAsync(context);
        await this.identityService.ActivateCurrentSettingAsync(context);
    }

    private async Task ActivateIdentityProviderAsync(ApplicationDbContext context, int samlSettingsId)
    {
        // The id is looked up before anything is deactivated, so an unknown id throws
        // InvalidArgumentException and leaves the current mode untouched.
        var existingSamlSettings = await this.samlService.GetSamlSettingsAsync(context, samlSettingsId);

        if (existingSamlSettings == null)
        {
            throw new InvalidArgumentException(ErrorCode.IDPInvalidSAMLId, nameof(samlSettingsId), "Invalid SAML settings ID");
        }

        await this.identityService.DeactivateCurrentSettingAsync(context);
        await this.ldapService.DeactivateDirectoryConnectionAsync(context);
        await this.samlService.EnableSamlSettingsAsync(context, samlSettingsId);
    }

    private async Task ActivateLdapAsync(ApplicationDbContext context, int ldapId)
    {
        // As with SAML, a missing directory throws EntityNotFoundException before any service is
        // deactivated.
        var existingLdapSettings = await this.ldapService.ConfigurationManager.GetAsync(context, ldapId);

        if (existingLdapSettings == null)
        {
            throw new EntityNotFoundException(ErrorCode.LdapConnectionNotFound, ldapId.ToString());
        }

        await this.identityService.DeactivateCurrentSettingAsync(context);
        await this.samlService.DisableCurrentSamlSettingsAsync(context);
        await this.ldapService.ActivateDirectoryConnectionAsync(context, ldapId);
    }

    /// <summary>
    /// Turns off all three modes with no lookup step, since no id is involved.
    /// </summary>
    private async Task DeactivateAllAsync(ApplicationDbContext context)
    {
        await this.identityService.DeactivateCurrentSettingAsync(context);
        await this.ldapService.DeactivateDirectoryConnectionAsync(context);
        await this.samlService.DisableCurrentSamlSettingsAsync(context);
    }

    private void LogOffNotLocalUsers()
    {
        this.browserNotificationService.SendLogoffUsersRequest();
    }
}
