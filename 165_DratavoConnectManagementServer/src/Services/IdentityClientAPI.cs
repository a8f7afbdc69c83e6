/*
 * Acts as the SAML service-provider side of the link to an identity provider. It builds and signs
 * this server's metadata, registers the application with the provider, and hands login and logout
 * messages to a delegate. Initialize must run first, because it stores the certificate that every
 * later SAML and metadata call reuses. Registration reads the provider metadata into the settings,
 * adds the SAML app through a shared V2 client, posts claim mappings, rebuilds the SAML handler,
 * then sets up SCIM registration through a fresh V1 client.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Extensions;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Identity.Resources;
using Dratavo.Identity.Resources.Contracts;
using Dratavo.Identity.Resources.Contracts.V2;
using Dratavo.Identity.Resources.Enums;
using Dratavo.Identity.Resources.Exceptions;
using Dratavo.Identity.Resources.Implementation;
using Dratavo.Identity.Resources.Model;
using Dratavo.Identity.Resources.Model.ApplicationExtensionsMapping;
using Dratavo.Identity.Resources.Utils;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Dratavo.Connect.ManagementServer.DataStructures.Authentication;
using ITfoxtec.Identity.Saml2.Schemas;
using ITfoxtec.Identity.Saml2.Schemas.Metadata;

using V1 = Dratavo.Identity.Resources.Contracts.V1;
using V2 = Dratavo.Identity.Resources.Contracts.V2;

namespace Dratavo.Connect.ManagementServer.Services;

public class IdentityClientAPI : IIdentityClientAPI
{
    #region Logger

    private static readonly ILogger Log = Serilog
        .Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    #endregion

    #region Locks

    /// <summary>
    /// The lock is static, so it guards lazy creation of resourceClientV2 across every instance,
    /// even though that field belongs to each instance.
    /// </summary>
    private static readonly object ClientLock = new();

    #endregion Locks

    /// <summary>
    /// Only the delegate is set here. The certificate and metadata stay null until Initialize runs,
    /// and the handler and V2 client stay null until registration, refetch or the construct methods
    /// fill them.
    /// </summary>
    public IdentityClientAPI(IMsUrlService msUrlService)
    {
        samlIdpDelegate = new SamlIdpDelegate(msUrlService);
    }

    #region Fields

    /// <summary>
    /// GetMetadataXml reads this field, so Initialize must run before it.
    /// </summary>
    private MetadataDescriptor metadataDescriptor;
    /// <summary>
    /// This handler is passed by ref to the delegate's login and logout calls, so those calls can
    /// replace it. Registration, refetch and ConstructIdentitySDK rebuild it from the current
    /// settings.
    /// </summary>
    private ISaml2AuthenticationHandler saml2AuthenticationHandler;
    /// <summary>
    /// Once built, the V2 client is reused. ValidateAndConstructResourceClientV2 creates it only
    /// while it is null, and ConstructIdentityResourceClient can overwrite it with a client built
    /// from new settings.
    /// </summary>
    private IAuthorizationServerResourceManager resourceClientV2;
    private X509Certificate2 certificate;
    private SamlIdpDelegate samlIdpDelegate;

    #endregion

    /// <summary>
    /// One certificate fills both certificate parameters of the SP descriptor and also signs the
    /// metadata, so a new certificate takes effect in metadata and SAML calls only after Initialize
    /// runs again.
    /// </summary>
    public void Initialize(X509Certificate2 cert)
    {
        certificate = cert;

        // A single HTTP-POST assertion consumer endpoint, marked as default, is advertised at the
        // fixed login URL.
        var assertionConsumerService = new AssertionConsumerService
        {
            Binding = ProtocolBindings.HttpPost,
            IsDefault = true,
            Location = new Uri(SamlIdpDelegate.CONNECTIDENTITYLOGIN)
        };

        var assertionConsumerServices = new List<AssertionConsumerService>();
        assertionConsumerServices.Add(assertionConsumerService);

        // Logout is likewise advertised as one HTTP-POST endpoint at the fixed logout URL.
        var singleLogoutService = new SingleLogoutService
        {
            Location = new Uri(SamlIdpDelegate.CONNECTIDENTITYLOGOUT),
            Binding = ProtocolBindings.HttpPost,
        };

        var spDescriptor = new SpMetadataDescriptor(
        assertionConsumerServices,
        true,
        true,
        certificate,
        certificate,
        NameIdentifierFormats.Unspecified)
        {
            SingleLogoutServices = new List<SingleLogoutService> { singleLogoutService }
        };


        metadataDescriptor = new MetadataDescriptor(SamlIdpDelegate.CONNECTENTITYID, spDescriptor);
        // Only the end certificate is embedded in the signed metadata, not its chain, and the
        // signature uses RSA with SHA-256.
        metadataDescriptor.CertificateIncludeOption = X509IncludeOption.EndCertOnly;
        metadataDescriptor.SignatureAlgorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";

        metadataDescriptor.MetadataSigningCertificate = certificate;
    }

    /// <summary>
    /// The request is built with this server's entity id and the stored certificate. The handler
    /// goes by ref, so the delegate may replace it.
    /// </summary>
    public string LogoutRequest(
        string sessionId,
        string name,
        IdentitySettings identitySettings)
    {
        return samlIdpDelegate.LogoutRequest(
            ref saml2AuthenticationHandler, sessionId, name, identitySettings, certificate, SamlIdpDelegate.CONNECTENTITYID);
    }

    /// <summary>
    /// Order matters here. The metadata fetch writes the provider URLs and signing certificate into
    /// identitySettings before the handler is rebuilt from them, and the app must exist before
    /// claims and SCIM registration are configured. The same settings object is changed in place
    /// and returned.
    /// </summary>
    public async Task<IdentitySettings> RegisterWithIdentity(IdentitySettings identitySettings)
    {
        SamlMetadataExchangeRequest samlMetadataExchangeRequest;

        PopulateIdentityMetadata(identitySettings, out samlMetadataExchangeRequest);

        // A client is built only when none exists, so one built earlier from other settings is
        // kept.
        ValidateAndConstructResourceClientV2(identitySettings);

        try
        {
            var result = await resourceClientV2.AddSamlApplicationToIdentityProviderAsync(
                samlMetadataExchangeRequest).ConfigureAwait(false);

            Log.Debug(" msg:{Message} ver:{Version} appRefId:{ResultApplicationReferenceId}",
                result.Message,
                result.Version,
                result.Result.ApplicationReferenceId);
        }
        catch (InvalidApiRequestDataException ex)
        {
            Log.Error(ex, "Error registering SAML application with Identity");
            // Only invalid-request errors are wrapped as a failed SAML app creation; other
            // exceptions from the call propagate unchanged.
            throw new FailedServiceCallException(WebEntities.ErrorCode.IDPCreateSAMLAppFailed, ex.Message, ex.Message);
        }

        await ProvideClaimMappingstoIdentity(identitySettings);

        Log.Debug("Re-creating Identity SDK");

        saml2AuthenticationHandler = samlIdpDelegate.ConstructIdentitySDK(identitySettings, certificate, SamlIdpDelegate.CONNECTENTITYID);

        // A non-200 reply here throws after the SAML app and claim mappings were already created
        // on the provider.
        await EnableDynamicClientRegistration(identitySettings);

        return identitySettings;
    }

    /// <summary>
    /// This path is for an app that is already registered. It re-reads the provider metadata,
    /// resends the claim mappings and rebuilds the handler, but does not create the app or set up
    /// SCIM.
    /// </summary>
    public async Task<IdentitySettings> RefetchIdentityMetadata(IdentitySettings identitySettings)
    {
        SamlMetadataExchangeRequest samlMetadataExchangeRequest;

        PopulateIdentityMetadata(identitySettings, out samlMetadataExchangeRequest);

        await ProvideClaimMappingstoIdentity(identitySettings);

        Log.Debug("Re-creating Identity SDK");
        saml2AuthenticationHandler = samlIdpDelegate.ConstructIdentitySDK(identitySettings, certificate, SamlIdpDelegate.CONNECTENTITYID);

        return identitySettings;
    }

    private void PopulateIdentityMetadata(IdentitySettings identitySettings, out SamlMetadataExchangeRequest samlMetadataExchangeRequest)
    {
        // The trailing slash is trimmed first, so a base ending in "/idp/" gives "/idp/metadata"
        // rather than "/idp//metadata".
        var metadataUrl = $"{identitySettings.IdentityUri.TrimEndIfApplies("/")}/metadata";

        Log.Debug("fetching Metadata from Identity {MetadataUrl}", metadataUrl);

        MetadataRequestContext metaDataReader = null;
        try
        {
            metaDataReader = MetadataReader.ReadIdpMetaData(metadataUrl);
        }
        catch (Exception ex)
        {
            // Any exception from the read becomes a metadata-read service error that carries the
            // URL.
            throw new FailedServiceCallException(WebEntities.ErrorCode.IDPMetadataReadFailed, metadataUrl, ex);
        }

        // The first listed signing certificate is taken. The login and logout URLs are the ones
        // listed under the HTTP-POST binding, the same binding this side advertises.
        identitySettings.IDPSigningCertificateBase64 = metaDataReader.SignatureValidationCertificatesAsBase64String[0];
        identitySettings.SSOLogoutUrl = metaDataReader.LogoutServicesBindingUrls["urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST"];
        identitySettings.SSOLoginUrl = metaDataReader.SingleSignOnServicesBindingUrls["urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST"];
        identitySettings.EntityId = metaDataReader.EntityID;

        Log.Debug("Metadata fetched. EntityId: {EntityId}", metaDataReader.EntityID);

        Log.Debug("Providing Connect Metadata to Identity via callback URL {Connectidentitymetadata}", SamlIdpDelegate.CONNECTIDENTITYMETADATA);

        // The request points the provider at this server's metadata callback URL and marks roles
        // as managed and assigned by the provider.
        samlMetadataExchangeRequest = new SamlMetadataExchangeRequest(SamlIdpDelegate.CONNECTIDENTITYMETADATA) { RoleManagedType = RoleManagedTypeLkUp.MANAGEANDASSIGNBYIDP };
    }

    /// <summary>
    /// Ten fixed pairs are sent in one batch, each pairing this side's claim name as text with a
    /// provider system attribute. For example, UniqueNumber maps to the employee-number attribute
    /// and UserIdRef to the provider's id.
    /// </summary>
    private async Task ProvideClaimMappingstoIdentity(IdentitySettings identitySettings)
    {
        Log.Debug("Providing claim mappings to Identity");

        var listOfMappings = new List<ApplicationClaimsMappingRequest>();

        listOfMappings.Add(new ApplicationClaimsMappingRequest(
            ClaimName.Email.ToString(),
            SystemAttributesEnum.EMAIL));

        listOfMappings.Add(new ApplicationClaimsMappingRequest(
            ClaimName.FirstName.ToString(),
            SystemAttributesEnum.FIRSTNAME));

        listOfMappings.Add(new ApplicationClaimsMappingRequest(
            ClaimName.LastName.ToString(),
            SystemAttributesEnum.LASTNAME));

        listOfMappings.Add(new ApplicationClaimsMappingRequest(
            ClaimName.UserName.ToString(),
            SystemAttributesEnum.USERNAME));

        listOfMappings.Add(new ApplicationClaimsMappingRequest(
            ClaimName.Roles.ToString(),
            SystemAttributesEnum.ROLES));

        listOfMappings.Add(new ApplicationClaimsMappingRequest(
            ClaimName.RoleIds.ToString(),
            SystemAttributesEnum.ROLEIDS));

        listOfMappings.Add(new ApplicationClaimsMappingRequest(
            ClaimName.UniqueNumber.ToString(),
            SystemAttributesEnum.EMPLOYEENUMBER));

        listOfMappings.Add(new ApplicationClaimsMappingRequest(
            ClaimName.UserIdRef.ToString(),
            SystemAttributesEnum.ID));

        listOfMappings.Add(new ApplicationClaimsMappingRequest(
            ClaimName.GroupIdRef.ToString(),
            SystemAttributesEnum.GROUPIDS));

        listOfMappings.Add(new ApplicationClaimsMappingRequest(
            ClaimName.MemberOf.ToString(),
            SystemAttributesEnum.MEMBEROF));

        // The V2 client is ensured here too, because refetch reaches this method without
        // registration having built it.
        ValidateAndConstructResourceClientV2(identitySettings);

        // Only the reply message is logged; no status is inspected, so the caller carries on
        // whatever the reply says.
        var result = await resourceClientV2.CreateApplicationClaimsAsync(listOfMappings).ConfigureAwait(false);
        Log.Debug(" result: {ResultMessage}", result.Message);
    }

    /// <summary>
    /// Each call makes a new SCIM client id and secret and overwrites the stored pair, so earlier
    /// credentials are replaced unless the provider rejects the update.
    /// </summary>
    public async Task EnableDynamicClientRegistration(IdentitySettings identitySettings)
    {
        Log.Debug("Generating SCIM clientId and secret");

        // The old pair is kept so the failure branch below can restore it.
        var previousScimClientId = identitySettings.ScimClientId;
        var previousScimClientSecret = identitySettings.ScimClientSecret;

        // Both values are fresh random GUID strings of 36 characters each, with hyphens.
        identitySettings.ScimClientId = Guid.NewGuid().ToString();
        identitySettings.ScimClientSecret = Guid.NewGuid().ToString();

        Log.Debug("scim clientId {IdentitySettingsScimClientId}", identitySettings.ScimClientId);

        // A new V1 client is built on every call and not cached. It requests the Applications.GET,
        // Applications.UPDATE, Domains.GET and Tenant.GET scopes that the V2 scope list lacks.
        var resourceClientV1 = ConstructIdentityResourceClientV1(identitySettings);

        Log.Debug("connect base: {Connectbase}", SamlIdpDelegate.CONNECTBASE);

        Log.Debug("dcr: {Connectdcr}", SamlIdpDelegate.CONNECTDCR);

        Log.Debug("scimbase: {Connectscimbase}", SamlIdpDelegate.CONNECTSCIMBASE);

        // One OAuth registration endpoint, plus the SCIM base and token URLs as app extensions,
        // tell the provider where to register and provision.
        var dynamicRegistrationEndpoints = new List<ApplicationDynamicRegistrationEndPoints>
        {
            new(SamlIdpDelegate.CONNECTDCR, ApplicationDynamicRegistrationTypeLkUp.OAUTH)
        };

        var appExtensions = new List<ApplicationExtension>
        {
            new (ApplicationExtensionLkUp.SCIMBASEURL, SamlIdpDelegate.CONNECTSCIMBASE),
            new (ApplicationExtensionLkUp.SCIMSERVERAUTHORIZATIONURL, SamlIdpDelegate.CONNECTSCIMTOKEN)
        };

        var dcrRequest = new ApplicationDynamicRegistrationRequest("api", SamlIdpDelegate.CONNECTBASE, dynamicRegistrationEndpoints, appExtensions);

        var result = await resourceClientV1.UpdateApplicationDynamicRegistrationConfiguration(dcrRequest);

        LogApiDataResult("resourceClientV1.UpdateApplicationDynamicRegistrationConfiguration", result);

        // A non-200 reply restores the previous SCIM credentials and is reported to the caller.
        if (result.StatusCode == 200)
        {
            Log.Information("Successfully communicated Urls to IDP. api/dcr/register endpoint call expected.");
        }
        else
        {
            Log.Warning("Error Response while Communicating Urls to IDP. Message = " + result.Message);
            identitySettings.ScimClientId = previousScimClientId;
            identitySettings.ScimClientSecret = previousScimClientSecret;
            throw new FailedServiceCallException(WebEntities.ErrorCode.IDPCreateSAMLAppFailed, result.Message, result.Message);
        }
    }

    /// <summary>
    /// One extension mapping for the product id is written through a fresh V1 client, and the reply
    /// is not inspected.
    /// </summary>
    public async Task SetSalesForceAssetIdExtension(
        IdentitySettings identitySettings,
        string salesForceAssetId)
    {
        var resourceClientV1 = ConstructIdentityResourceClientV1(identitySettings);

        var mapping = new ApplicationExtension(ApplicationExtensionLkUp.SALESFORCEPRODUCTID, salesForceAssetId);

        await resourceClientV1.UpdateApplicationExtensionMapping(new ApplicationExtensionsMappingRequest(
            [mapping]
        ));
    }

    /// <summary>
    /// Serialises the descriptor built by Initialize, so the XML reflects the certificate from the
    /// latest Initialize call.
    /// </summary>
    public XmlDocument GetMetadataXml()
    {
        return metadataDescriptor.ToXmlDocument();
    }

    /// <summary>
    /// The delegate parses the posted SAML form into user info; the handler goes by ref and may be
    /// replaced.
    /// </summary>
    public UserIdentityInfo GetUserIdentityInfo(List<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>> formData, IdentitySettings identitySettings)
    {
        var userIdentityInfo = samlIdpDelegate.GetUserIdentityInfo(ref saml2AuthenticationHandler, formData, SamlIdpDelegate.CONNECTENTITYID, identitySettings, certificate);

        // Source is overwritten with the SAML source name, whatever the delegate set.
        userIdentityInfo.securityUser.Source = IDPSource.Saml.ToString();

        return userIdentityInfo;
    }

    /// <summary>
    /// Rebuilds only the handler from the given settings and the stored certificate, leaving the V2
    /// client untouched.
    /// </summary>
    public void ConstructIdentitySDK(IdentitySettings identitySettings)
    {
        saml2AuthenticationHandler = samlIdpDelegate.ConstructIdentitySDK(identitySettings, certificate, SamlIdpDelegate.CONNECTENTITYID);
    }

    /// <summary>
    /// The posted logout form is handled by the delegate, and extraLogging is passed straight
    /// through to it.
    /// </summary>
    public IdpLogoutRequestProcessedDto ProcessLogoutRequestFromIdentity(
        List<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>> formData,
        IdentitySettings identitySettings,
        bool extraLogging)
    {
        return samlIdpDelegate.ProcessLogoutRequestFromIdp(
            ref saml2AuthenticationHandler,
            formData,
            identitySettings,
            certificate,
            SamlIdpDelegate.CONNECTENTITYID,
            extraLogging);
    }

    public string ProcessLogoutResponseFromIdentity(List<KeyValuePair<string, Microsoft.Extensions.Primitives.StringValues>> formData, IdentitySettings identitySettings)
    {
        return samlIdpDelegate.ProcessLogoutResponseFromIdp(
            ref saml2AuthenticationHandler,
            formData,
            identitySettings,
            certificate,
            SamlIdpDelegate.CONNECTENTITYID);
    }

    /// <summary>
    /// relayState passes unchanged to the delegate, which builds the login request with the stored
    /// certificate and entity id.
    /// </summary>
    public string LoginRequest(string relayState, IdentitySettings identitySettings)
    {
        return samlIdpDelegate.LoginRequest(
            ref saml2AuthenticationHandler,
            relayState,
            identitySettings,
            certificate,
            SamlIdpDelegate.CONNECTENTITYID);
    }

    /// <summary>
    /// With onlyForValidation set to true, the client is still built, which exercises the given
    /// credentials, and then dropped, so settings can be checked without replacing the live client.
    /// </summary>
    public void ConstructIdentityResourceClient(IdentitySettings identitySettings, bool onlyForValidation = false)
    {
        try
        {
            var identityClient = ConstructIdentityResourceClientV2(identitySettings);

            if (!onlyForValidation)
            {
                resourceClientV2 = identityClient;
            }
        }
        catch (TokenRequestValidationException ex)
        {
            Log.Error(ex, "Constructing Resource Client");
            throw new FailedServiceCallException(WebEntities.ErrorCode.IDPResourceClientConstructionError);
        }
    }

    private IAuthorizationServerResourceManager ConstructIdentityResourceClientV2(IdentitySettings identitySettings)
    {
        // This is a space-separated scope string. Unlike the V1 list, it has no Applications.GET,
        // Applications.UPDATE, Domains or Tenant scope, and it adds OnlyAuthenticatedUser.
        var scope = "Users.GET Users.UPDATE Roles.GET Roles.INSERT Applications.INSERT OnlyAuthenticatedUser";

        Log.Information(
            "Constructing Identity Resource Client V2 for {IdentitySettingsIdentityUri} with scopes {Scope}",
            identitySettings.IdentityUri,
            scope);

        try
        {
            // Uses the client-credentials flow against IdentityUri with the stored client id and
            // secret. Only TokenRequestValidationException is converted; other errors propagate
            // unchanged.
            var resourceClient = new AuthorizationServerResourceManagerBuilder<V2.IAuthorizationServerResourceManager>()
                .GetAuthorizationServerReourceManagerWithClientCredentialsFlow(
                    identitySettings.IdentityUri,
                    string.Empty,
                    "api",
                    identitySettings.ClientId,
                    identitySettings.ClientSecret,
                    scope);

            Log.Debug("created resourceClientV2 with scopes {Join}", string.Join(" ", resourceClient.ConsentedScopes));
            return resourceClient;
        }
        catch (TokenRequestValidationException ex)
        {
            Log.Error(ex, "Constructing Resource Client");
            throw new FailedServiceCallException(WebEntities.ErrorCode.IDPResourceClientConstructionError);
        }
    }

    private V1.IAuthorizationServerResourceManager ConstructIdentityResourceClientV1(IdentitySettings identitySettings)
    {
        // The wider scope set is what the SCIM registration and extension-mapping calls go
        // through.
        var scope = "Users.GET Users.UPDATE Roles.GET Roles.INSERT Applications.INSERT Applications.GET Applications.UPDATE Domains.GET Tenant.GET";

        Log.Information("Constructing Identity Resource Client V1 for {IdentitySettingsIdentityUri} with scopes {Scope}", identitySettings.IdentityUri, scope);

        try
        {
            var resourceClient = new AuthorizationServerResourceManagerBuilder<V1.IAuthorizationServerResourceManager>()
                .GetAuthorizationServerReourceManagerWithClientCredentialsFlow(
                    identitySettings.IdentityUri,
                    string.Empty,
                    "api",
                    identitySettings.ClientId,
                    identitySettings.ClientSecret,
                    scope);

            Log.Debug("created resourceClientV1 with scopes {Join}", string.Join(" ", resourceClient.ConsentedScopes));
            return resourceClient;
        }
        catch (TokenRequestValidationException ex)
        {
            Log.Error(ex, "Constructing Resource Client V1");
            throw new FailedServiceCallException(WebEntities.ErrorCode.IDPResourceClientConstructionError);
        }
    }

    /// <summary>
    /// Creation is double-checked. The unlocked null check skips the lock once a client exists, and
    /// the check inside the lock stops two threads that both saw null from each building a client.
    /// Settings passed on later calls are ignored once a client exists.
    /// </summary>
    private void ValidateAndConstructResourceClientV2(IdentitySettings identitySettings)
    {
        if (resourceClientV2 != null)
        {
            return;
        }

        lock (ClientLock)
        {
            if (resourceClientV2 == null)
            {
                Log.Information("Found Identity resource client object to be null.");
                resourceClientV2 = ConstructIdentityResourceClientV2(identitySettings);
            }
        }
    }

    /// <summary>
    /// Writes the message, status code, version and any response exception of a V1 reply at debug
    /// level under the given title.
    /// </summary>
    private void LogApiDataResult(string title, ApiResponse ar)
    {
        Log.Debug("{Title} msg: {ArMessage} stat:{ArStatusCode} ver: {ArVersion} ex:{ArResponseException}",
            title,
            ar.Message,
            ar.StatusCode,
            ar.Version,
            ar.ResponseException);
    }
}
