/*
 * Manages SAML identity-provider settings stored in the application database and keeps the SAML
 * client API in step with whichever settings record is active. On startup and whenever settings
 * are enabled, it ensures a signing certificate is stored on the settings record, initializes the
 * client with it, and then builds the identity SDK from the settings. Create, update, enable,
 * disable and delete operations go through IdentityDatabaseService, write audit entries, and keep
 * an optional Graph API client record tied to each settings id. Helpers validate incoming views,
 * fill a view from IdP metadata XML, parse group names from a memberOf claim, and probe the login
 * URL for health reporting.
 */
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Microsoft.EntityFrameworkCore;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.HealthCheck;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Settings;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Services.Communication;
using Dratavo.Connect.ManagementServer.Services.Database;
using Dratavo.Connect.ManagementServer.Services.Encryption;
using Dratavo.Connect.ManagementServer.Services.Ldap;
using Dratavo.Connect.ManagementServer.Services.Licensing;
using Dratavo.Connect.ManagementServer.Utilities;
using Dratavo.Connect.ManagementServer.Utilities.Pagination;
using Dratavo.Connect.ManagementServer.WebEntities;
using Dratavo.Connect.ManagementServer.WebEntities.Settings;
using Dratavo.Identity.Resources.Utils;


namespace Dratavo.Connect.ManagementServer.Services;

public class SAMLService : ISAMLService
{
    /// <summary>
    /// Logger scoped to the declaring type, so every entry is tagged with this service's context.
    /// </summary>
    private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

    public SAMLService(
        IIdentityDatabaseService identityDatabaseService,
        ISAMLClientAPI samlClientAPI,
        IMsDbContextFactory msDbContextFactory,
        IMsCertificateAccessorService certificateAccessorService,
        IAuditLoggingService auditLoggingService,
        IEncryptionService encryptionService)
    {
        IdentityDatabaseService = identityDatabaseService;
        SAMLClientAPI = samlClientAPI;
        MsDbContextFactory = msDbContextFactory;
        CertificateAccessorService = certificateAccessorService;
        AuditLoggingService = auditLoggingService;
        EncryptionService = encryptionService;
    }

    private IIdentityDatabaseService IdentityDatabaseService { get; }

    private ISAMLClientAPI SAMLClientAPI { get; }

    private IMsDbContextFactory MsDbContextFactory { get; }

    private IMsCertificateAccessorService CertificateAccessorService { get; }

    private IAuditLoggingService AuditLoggingService { get; }

    private IEncryptionService EncryptionService { get; }

    /// <summary>
    /// Raised with the settings id and its enabled flag after a SAML IdP has been enabled or
    /// updated; disabling or deleting does not raise it.
    /// </summary>
    public event EventHandler<(int samlSettingsId, bool isEnabled)> OnSamlIdentityProviderUpdated;

    /// <summary>
    /// Startup hook: when an enabled SAML settings record is active, it prepares the signing
    /// certificate, initializes the client and builds the SDK, in that order. If any of those steps
    /// throws, the record is saved with Enabled set to false, so the next start skips it instead of
    /// failing again.
    /// </summary>
    public async Task InitializeAsync()
    {
        var context = MsDbContextFactory.CreateNewApplicationDbContext();
        
        var samlSettings = await IdentityDatabaseService.GetActiveIDPSettingsByTypeAsync(context, IDPSource.SAMLSettings);
        if (samlSettings != null && samlSettings.Enabled)
        {
            try
            {
                string certificateData = await GetOrStoreSigningCertificate(samlSettings, context);
                SAMLClientAPI.Initialize(certificateData);
                
                var id = samlSettings.Id;
                Log.Information("Generic SAML IDP is Enabled in DB (Id = {SamlSettingsId})", id);
                ConstructSdkAndResourceClient(samlSettings);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error Initializing Generic IDP Objects. Disabling IDP");
                samlSettings.Enabled = false;
                await IdentityDatabaseService.SaveSettingsAsync(context, samlSettings);
            }
        }
        else
        {
            Log.Information("SAML is not Enabled in DB");
        }
    }

    /// <summary>
    /// Returns base64 certificate data for the SAML client, reusing the stored value when it still
    /// parses as an X509 certificate. Otherwise it fetches a new certificate, saves it onto the
    /// settings through the given context, and returns it.
    /// </summary>
    private async Task<string> GetOrStoreSigningCertificate(IdentitySettings samlSettings, ApplicationDbContext context)
    {
        if (!string.IsNullOrEmpty(samlSettings.CertificateBase64))
        {
            try
            {
                // Parsed only to prove the stored base64 decodes to a certificate; the object is
                // discarded and the original string is returned.
                _ = new X509Certificate2(Convert.FromBase64String(samlSettings.CertificateBase64));
                var id = samlSettings.Id;
                Log.Information("using stored certificate for SAML settings (Id = {SamlSettingsId})", id);
                return samlSettings.CertificateBase64;
            }
            catch (Exception exception)
            {
                var id = samlSettings.Id;
                // Falls through to fetch a replacement rather than failing, so a corrupt stored
                // value heals itself on the next registration.
                Log.Warning(exception, "invalid stored certificate for SAML settings (Id = {SamlSettingsId}), will use new one", id);
            }
        }

        var idInfo = samlSettings.Id;
        Log.Information("stored certificate not found. storing current certificate  (Id = {SamlSettingsId})", idInfo);

        // saml needs a certificate that can generate RSA signatures, otherwise IdentityModel would fail the connection.
        // Authentication API server only provides ES256 certificate for websocket.
        // thus, will need to fetch and store a specific certificate for SAML
        var rootCaCertificate = await CertificateAccessorService.FetchCaCertificate().ConfigureAwait(false);
        // The Exportable flag is required because the certificate, including its private key, is
        // exported to PFX below.
        var exportableCert = await CertificateAccessorService.FetchWebsocketCertificate(rootCaCertificate.Thumbprint, MSParameterInfo.ComponentId, X509KeyStorageFlags.Exportable).ConfigureAwait(false);

        var exportableCertBytes = exportableCert.Export(X509ContentType.Pfx);
        var exportableCertBase64 = Convert.ToBase64String(exportableCertBytes);

        samlSettings.CertificateBase64 = exportableCertBase64;
        // Persists the new CertificateBase64, so later calls take the early return above instead
        // of fetching again.
        await context.SaveChangesAsync().ConfigureAwait(false);

        return exportableCertBase64;
    }

    /// <summary>
    /// True when IdentityDatabaseService reports an active SAML settings record, false when it
    /// returns null.
    /// </summary>
    public async Task<bool> IsSamlEnabledAsync(ApplicationDbContext context)
    {
        return await IdentityDatabaseService.GetActiveIDPSettingsByTypeAsync(context, IDPSource.SAMLSettings).ConfigureAwait(false) != null;
    }

    public async Task<PaginatedItems<SAMLSettingsView>> GetAllSamlSettingsAsync(ApplicationDbContext context, string sortProperty = null, bool sortAsc = true, int skip = 0, int take = 100)
    {
        // Retrieve paginated SAML settings from the database
        var identitySettingsList = await IdentityDatabaseService.GetAllSettingsAsync(context, IDPSource.SAMLSettings, sortProperty, sortAsc, skip, take).ConfigureAwait(false);
        // On no results, the returned page has TotalCount 0 and its Items left at the type's
        // default.
        if (identitySettingsList == null || identitySettingsList.Items.Count == 0)
            return new PaginatedItems<SAMLSettingsView> { TotalCount = 0 };

        // Graph clients for the whole page are fetched in one query by settings id instead of once
        // per row.
        var ids = identitySettingsList.Items.Select(x => x.Id).ToArray();
        var graphApiClients = await IdentityDatabaseService.GetGraphApiClientAsync(context, ids);
        
        //Create Dictionary of GraphApiClient for Key IdentitySettingId
        var graphApiClientsDictionary = graphApiClients == null 
            ? new Dictionary<int, GraphApiClient>() 
            : graphApiClients.ToDictionary(x => x.IdentitySettingsId, x => x);
        
        // Convert IDPSettings to SAMLSettingsView and include ID
        var identitySettingsView = new PaginatedItems<SAMLSettingsView>
        {
            Items= identitySettingsList.Items.Select(x => new SAMLSettingsView(x, graphApiClientsDictionary.GetValueOrDefault(x.Id))).ToList(),
            TotalCount = identitySettingsList.TotalCount
        };

        return identitySettingsView;
    }

    /// <summary>
    /// Returns null for an unknown id instead of throwing, so the caller decides how to report it.
    /// </summary>
    public async Task<SAMLSettingsView> GetSamlSettingsAsync(ApplicationDbContext context, int samlSettingsId)
    {
        var samlSettings = await IdentityDatabaseService.GetSettingsByIdAsync(context, samlSettingsId).ConfigureAwait(false);
        if (samlSettings == null)
        {
            return null;
        }
        var graphApiClient = await IdentityDatabaseService.GetGraphApiClientAsync(context, samlSettingsId);
        return new SAMLSettingsView(samlSettings, graphApiClient);
    }

    /// <summary>
    /// Returns the active SAML settings as a view, or null when none is active. The Graph client
    /// secret is decrypted into the view only on request and only when a client exists.
    /// </summary>
    public async Task<SAMLSettingsView> GetEnabledSamlSettingsAsync(ApplicationDbContext context, bool includeGraphClientSecret = false)
    {
        var identitySettings = await IdentityDatabaseService.GetActiveIDPSettingsByTypeAsync(context, IDPSource.SAMLSettings).ConfigureAwait(false);
        if (identitySettings == null)
        {
            return null;
        }
        var graphApiClient = await IdentityDatabaseService.GetGraphApiClientAsync(context, identitySettings.Id);
        var samlSettingsView = new SAMLSettingsView(identitySettings, graphApiClient);
        if (graphApiClient != null && includeGraphClientSecret)
        {
            samlSettingsView.GraphClientSecret.Secret = EncryptionService.Decrypt(graphApiClient.ClientSecret);
        }
        return samlSettingsView;
    }

    /// <summary>
    /// Validation runs outside the try, so invalid input reaches the caller as
    /// InvalidArgumentException. Failures while storing are only logged, and the caller gets no
    /// error.
    /// </summary>
    public async Task RegisterAndSaveSettingsAsDisabledAsync(ApplicationDbContext context, SAMLSettingsView samlSettingsView)
    {
        await ValidateSamlSettings(context, samlSettingsView);
        try
        {
            var samlSettings = GetSamlSettingsFromView(samlSettingsView);
            // New settings are always stored disabled, whatever the view says;
            // EnableSamlSettingsAsync is the path that activates them.
            samlSettings.Enabled = false;
            
            var created = await IdentityDatabaseService.AddSettingsAsync(context, samlSettings).ConfigureAwait(false);
            
            if (samlSettingsView.IsGraphApiEnabled)
            {
                // The Graph client is written after the settings row because it is keyed by the id
                // that AddSettingsAsync returns.
                var graphApi = MapSamlSettingsViewToGraphApiClient(samlSettingsView, created.Id);
                await IdentityDatabaseService.AddGraphApiClientAsync(context, created.Id, graphApi);
            }
            
            AuditLoggingService.IdpAuthCreated(created.Id, created);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error occurred while registering using new SAML settings");
        }
    }

    /// <summary>
    /// Switches the active SAML IdP to the given id. An unknown id throws. Any later failure is
    /// logged and swallowed.
    /// </summary>
    public async Task EnableSamlSettingsAsync(ApplicationDbContext context, int samlSettingsId)
    {
        Log.Debug("Enable SAML setting id = {SamlSettingsId}", samlSettingsId);

        var settings = await IdentityDatabaseService.GetSettingsByIdAsync(context, samlSettingsId).ConfigureAwait(false);
        if (settings == null)
        {
            throw new InvalidArgumentException(ErrorCode.IDPInvalidSAMLId, nameof(samlSettingsId), "Invalid SAML settings ID");
        }

        try
        {
            // Clears the current active record first, so at most one SAML record is enabled once
            // this id is set below.
            await DisableCurrentSamlSettingsAsync(context);
            
            Log.Information("Re-registering SAML based on new enabled SAML IDP settings");
            // Registration comes before the database flag. If it throws, the id is not marked
            // enabled and the event and audit entry are skipped, but the previously active record
            // has already been disabled.
            await RegisterSAML(context, settings).ConfigureAwait(false);
            await IdentityDatabaseService.SetEnabledSettingsStateAsync(context, true, samlSettingsId).ConfigureAwait(false);
            OnSamlIdentityProviderUpdated?.Invoke(this, (samlSettingsId, true));
            AuditLoggingService.IdpAuthSetActive(samlSettingsId, settings);                
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error occurred while enabling SAML settings (Id = {SamlSettingsId})", samlSettingsId);
        }
    }

    /// <summary>
    /// Turns off whichever SAML settings record is active and audits it. When none is active, it
    /// does nothing. Exceptions are logged, not rethrown, so callers such as
    /// EnableSamlSettingsAsync carry on.
    /// </summary>
    public async Task DisableCurrentSamlSettingsAsync(ApplicationDbContext context)
    {
        Log.Debug("Disable current SAML setting");

        try
        {
            var currentSamlSetting = await IdentityDatabaseService.GetActiveIDPSettingsByTypeAsync(context, IDPSource.SAMLSettings).ConfigureAwait(false);

            if (currentSamlSetting != null)
            {
                await IdentityDatabaseService.SetEnabledSettingsStateAsync(context, false, currentSamlSetting.Id).ConfigureAwait(false);
                AuditLoggingService.IdpAuthSetDeactived();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error occurred while disabling current SAML settings");
        }
    }

    public async Task UpdateSamlSettingsAsync(ApplicationDbContext context, int samlSettingsId, SAMLSettingsView samlSettingsView)
    {
        // Passing the id lets the record keep its own name during the uniqueness check.
        await ValidateSamlSettings(context, samlSettingsView, samlSettingsId);

        var samlSettings = GetSamlSettingsFromView(samlSettingsView);
        // UpdateSettingsAsync returns both the updated entity and its previous state. The previous
        // state feeds the audit entry, and its Id keys the Graph client calls.
        var (updated, old) = await IdentityDatabaseService
            .UpdateSettingsAsync(context, IDPSource.SAMLSettings, samlSettingsId, samlSettings)
            .ConfigureAwait(false);
        if (updated == null)
        {
            throw new InvalidArgumentException(
                ErrorCode.IDPInvalidSAMLId, 
                nameof(samlSettingsId), 
                "Invalid SAML settings ID");
        }

        // When Graph API is enabled, the client is updated in place. Turning it off deletes the
        // stored client and its encrypted secret.
        if (samlSettingsView.IsGraphApiEnabled)
        {
            var graphApi = MapSamlSettingsViewToGraphApiClient(samlSettingsView, old.Id);
            await IdentityDatabaseService.UpdateGraphApiClientAsync(context, old.Id, graphApi);
        }
        else
        {
            await IdentityDatabaseService.RemoveGraphApiClientAsync(context, old.Id);
        }

        // Raised before re-registration below, with the enabled flag taken from the view.
        OnSamlIdentityProviderUpdated?.Invoke(this, (old.Id, samlSettingsView.Enabled));

        AuditLoggingService.IdpAuthUpdated(samlSettingsId, updated, old);

        // if enabled re-register saml
        if (samlSettings.Enabled)
        {
            // Re-runs the full enable path: it disables the active record (possibly this one),
            // registers the client with these settings, and marks the record enabled again.
            await EnableSamlSettingsAsync(context, samlSettingsId).ConfigureAwait(false);
        }
    }

    public async Task DeleteSamlSettingsAsync(ApplicationDbContext context, int samlSettingsId)
    {
        // The Graph client is removed before the settings row. For an unknown id this removal
        // still runs before the exception below.
        await IdentityDatabaseService.RemoveGraphApiClientAsync(context, samlSettingsId);
        var deleted = await IdentityDatabaseService.DeleteSettingsAsync(context, IDPSource.SAMLSettings, samlSettingsId).ConfigureAwait(false);
        if (deleted == null)
        {
            throw new InvalidArgumentException(ErrorCode.IDPInvalidSAMLId, nameof(samlSettingsId), "Invalid SAML settings ID");
        }
        
        AuditLoggingService.IdpAuthDeleted(samlSettingsId, deleted);
    }

    /// <summary>
    /// Extracts group names from a memberOf claim. Entries are separated by ';' and are expected to
    /// be distinguished names such as "CN=Admins,OU=Groups,DC=corp;CN=Users,DC=corp", which gives
    /// Admins and Users. When no entry yields a CN, it falls back to a plain comma list, so "
    /// Admins, Users ," gives Admins and Users. Empty or whitespace input returns an empty list.
    /// </summary>
    public List<string> ParseGroupsFromMemberOfClaim(string claim)
    {
        if (string.IsNullOrWhiteSpace(claim))
        {
            return new List<string>();
        }

        var entries = claim.Split(';');
        var commonNames = new HashSet<string>();

        foreach (var entry in entries)
        {
            // Each entry is split into its comma-separated components. The "CN" key match is exact
            // and case-sensitive, with no trimming.
            var claimParts = entry.Split(',');
            foreach (var part in claimParts)
            {
                var keyValuePairs = part.Split('=');
                if (keyValuePairs[0] == "CN")
                {
                    // The HashSet drops repeated group names; a repeat is logged and does not
                    // reach the result.
                    if (!commonNames.Add(keyValuePairs[1]))
                    {
                        Log.Error("Group duplicate found for {S}", keyValuePairs[1]);
                    }

                    // Only the first CN component of each entry is used; the rest of the
                    // components are ignored.
                    break;
                }
            }
        }

        if (commonNames.Count > 0)
        {
            return commonNames.ToList();
        }
        // else continue cuz CN= not found

        return claim
            .Split(',')
            .Where(g => !string.IsNullOrWhiteSpace(g))
            .Select(g => g.Trim())
            .ToList();
    }

    /// <summary>
    /// Shared reader settings for every metadata load. Prohibiting DTDs makes any document that
    /// declares a DTD fail to load with an XmlException instead of being processed.
    /// </summary>
    private static XmlReaderSettings xmlReaderSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit };

    /// <summary>
    /// Fills the entity id, login and logout URLs, and signing certificate of a view from IdP
    /// metadata. The metadata comes either from MetadataUrl or from the uploaded base64
    /// MetadataFile. Each stage maps any failure to its own error code, so callers can tell an
    /// unreachable URL, an unreadable file, and metadata lacking the required fields apart.
    /// </summary>
    public SAMLSettingsView PopulateSamlSettingsFromMetadata(SAMLSettingsView samlSettingsView, bool fromUrl)
    {
        var metadataXmlDocument = new XmlDocument();
        if (fromUrl)
        {
            try
            {
                // new Uri rejects a relative or malformed URL before any request. XmlReader then
                // fetches the document from that address.
                using var reader = XmlReader.Create(new Uri(samlSettingsView.MetadataUrl).ToString(), xmlReaderSettings);
                metadataXmlDocument.Load(reader);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fail to get SAML metadata xml file from url: {MetadataUrl}", samlSettingsView.MetadataUrl);
                throw new InvalidArgumentException(ErrorCode.SettingsInvalidSAMLMetadataUrl, nameof(samlSettingsView.MetadataUrl));
            }
        }
        else
        {
            try
            {
                // The uploaded content is base64; it is decoded to bytes and read as UTF-8 text.
                var content = System.Text.Encoding.UTF8.GetString(samlSettingsView.MetadataFile.ContentFromBase64ToBytes());
                using var reader = XmlReader.Create(new StringReader(content), xmlReaderSettings);
                metadataXmlDocument.Load(reader);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Fail to read SAML metadata xml file");
                throw new InvalidArgumentException(ErrorCode.SettingsInvalidSAMLMetadataFile, nameof(samlSettingsView.MetadataFile));
            }
        }
        

        // Decode the SAML metadata XML
        try
        {
            var result = MetadataReader.ReadIdpMetaDataFromXmlDocument(metadataXmlDocument);

            samlSettingsView.EntityId = result.EntityID;
            // The lookups require a logout endpoint with the HTTP-Redirect binding and a login
            // endpoint with the HTTP-POST binding. A missing binding throws from the indexer and
            // becomes SettingsInvalidSAMLMetadata.
            samlSettingsView.SsoLogoutUrl = result.LogoutServicesBindingUrls["urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect"];
            samlSettingsView.SsoLoginUrl = result.SingleSignOnServicesBindingUrls["urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST"];
            samlSettingsView.CertificateFileName = "cert.pfx";
            // Only the first signature-validation certificate in the metadata is kept. Metadata
            // with none fails here and is reported as invalid metadata.
            samlSettingsView.CertificateFile = new FileView("cert.pfx", result.SignatureValidationCertificatesAsBase64String[0],
                "application/x-x509-ca-cert");
            // In URL mode MetadataFile can be null, and the null-conditional then sets
            // MetadataFileName to null.
            samlSettingsView.MetadataFileName = samlSettingsView.MetadataFile?.Name;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Fail to populate SAML setting from metadata");
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidSAMLMetadata, nameof(samlSettingsView));
        }

        return samlSettingsView;
    }

    /// <summary>
    /// Builds a health report for the SAML settings with the given id, or for the active record
    /// when no id is passed. Every exception inside is turned into fields of the returned state, so
    /// callers always get a result.
    /// </summary>
    public async Task<SAMLHealthState> TestSamlSettingsAsync(ApplicationDbContext context, int? samlSettingsId = null)
    {
        var state = new SAMLHealthState();

        try
        {
            IdentitySettings samlSettings;
            
            if (samlSettingsId.HasValue)
            {
                samlSettings = await IdentityDatabaseService.GetSettingsByIdAsync(context, samlSettingsId.Value);
            }
            else
            {
                samlSettings = await IdentityDatabaseService.GetActiveIDPSettingsByTypeAsync(context, IDPSource.SAMLSettings);
            }
            
            if (samlSettings != null)
            {
                state.SettingsExists = true;
                state.Name = samlSettings.Name;
                
                if (!string.IsNullOrEmpty(samlSettings.CertificateBase64))
                {
                    // Reports the stored SAML signing certificate (CertificateBase64), not the IdP
                    // certificate from the view.
                    X509Certificate2 cert = new(Convert.FromBase64String(samlSettings.CertificateBase64));
                    state.RootCertificate = new CertificateData(
                        cert.Thumbprint,
                        ComponentType.GenericSAML,
                        cert.NotAfter,
                        CertificateType.root,
                        Protocol.Websocket,
                        ComponentType.ActiveDirectory,
                        -1);
                }
                
                using HttpClient client = new HttpClient();

                try
                {
                    // Probes the login URL with an empty POST. Only a 404 counts as not found; any
                    // other status, including errors, counts as accessible.
                    var response = await client.PostAsync(samlSettings.SSOLoginUrl, new StringContent(""));

                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        state.Accessible = false;
                        state.Error = "Login url is not found";
                    }
                    else
                    {
                        state.Accessible = true;
                    }
                }
                catch (Exception ex)
                {
                    // Transport failures such as DNS errors or refused connections land here, with
                    // the exception message in the error text.
                    state.Accessible = false;
                    state.Error = "Login url is not accessible: " + ex.Message;
                }
            }
            else
            {
                state.SettingsExists = false;
            }
        }
        catch (Exception ex)
        {
            // Reached when loading the settings or parsing the stored certificate throws. Any
            // fields already set, such as SettingsExists, are kept.
            state.Accessible = false;
            state.Error = ex.Message;
        }
        
        return state;
    }

    /// <summary>
    /// Checks a view before it is stored, in this order: name, uniqueness, certificate, login URL,
    /// logout URL, then Graph settings. The first failure throws InvalidArgumentException.
    /// </summary>
    private async Task ValidateSamlSettings(ApplicationDbContext context, SAMLSettingsView samlSettingsView, int? samlSettingsIdToUpdate = null)
    {
        if (string.IsNullOrWhiteSpace(samlSettingsView.Name))
        {
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidSAMLName, nameof(samlSettingsView.Name), "SAML settings name is null or empty");
        }
        
        var existingSetting = await IdentityDatabaseService.GetSettingsByNameAsync(context, samlSettingsView.Name, IDPSource.SAMLSettings);
        // A name clash is allowed only with the record being updated. For example, updating id 5
        // under its own name passes, while creating a new record with that name throws.
        if (existingSetting != null && (!samlSettingsIdToUpdate.HasValue || samlSettingsIdToUpdate != existingSetting.Id))
        {
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidSAMLName, nameof(samlSettingsView.Name), "SAML settings name already exists, name must be unique");
        }

        Log.Debug("Validating received SAML settings");
        try
        {
            // ArgumentException raised by these certificate checks is rethrown as
            // SettingsInvalidSAMLCertificate.
            samlSettingsView.CertificateFile.Validate();
            // validate if the certificate is correct
            _ = new X509Certificate2(Convert.FromBase64String(samlSettingsView.CertificateFile.Content));
        }
        catch (ArgumentException ex)
        {
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidSAMLCertificate, nameof(samlSettingsView.CertificateFile), "Failed to validate signature validation certificate supplied via settings API", ex);
        }

        // Only absolute, well-formed URLs pass, so a value like "/sso/login" is rejected.
        if (!Uri.IsWellFormedUriString(samlSettingsView.SsoLoginUrl, UriKind.Absolute))
        {
            Log.Warning("SAML Login URL supplied via new SAML settings is invalid");
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidSAMLLoginURL, nameof(samlSettingsView.SsoLoginUrl));
        }

        if (!Uri.IsWellFormedUriString(samlSettingsView.SsoLogoutUrl, UriKind.Absolute))
        {
            Log.Warning("SAML Logout URL supplied via new SAML settings is invalid");
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidSAMLLogoutURL, nameof(samlSettingsView.SsoLogoutUrl));
        }

        if (samlSettingsView.IsGraphApiEnabled)
        {
            await ValidateGraphApiConfigurationAsync(context, samlSettingsView, samlSettingsIdToUpdate);
        }
    }

    /// <summary>
    /// Requires a Graph client id and tenant id. A secret is mandatory only when creating. Before
    /// accepting the settings, it proves the credentials work with a live connectivity check.
    /// </summary>
    private async Task ValidateGraphApiConfigurationAsync(ApplicationDbContext context, SAMLSettingsView samlSettingsView, int? samlSettingsIdToUpdate)
    {
        if (string.IsNullOrWhiteSpace(samlSettingsView.GraphClientId))
        {
            Log.Warning("IDP configuration Graph Client Id is invalid");
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidSAMLIdpGraphClientId, nameof(samlSettingsView.GraphClientId));
        }
        if (string.IsNullOrWhiteSpace(samlSettingsView.GraphTenantId))
        {
            Log.Warning("IDP configuration Graph Tenant Id is invalid");
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidSAMLIdpGraphTenantId, nameof(samlSettingsView.GraphTenantId));
        }
        var isUpdate = samlSettingsIdToUpdate.HasValue;
        var secretSupplied =  !string.IsNullOrWhiteSpace(samlSettingsView.GraphClientSecret.Secret);
        if (!secretSupplied && !isUpdate)
        {
            Log.Warning("IDP configuration Graph Client Secret is invalid");
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidSAMLIdpGraphClientSecret, nameof(samlSettingsView.GraphClientSecret));
        }

        // On update with a blank secret, the stored encrypted secret is decrypted and used, so the
        // credentials still get tested without resending the secret.
        var graphApiClient = isUpdate ? 
            await IdentityDatabaseService.GetGraphApiClientAsync(context, samlSettingsIdToUpdate.Value) : 
            null;
        var secretToCheckConnection = secretSupplied ? samlSettingsView.GraphClientSecret.Secret : EncryptionService.Decrypt(graphApiClient?.ClientSecret);
        
        var graphConnection = new GraphConnection(samlSettingsView.GraphTenantId, samlSettingsView.GraphClientId, secretToCheckConnection);
        var canConnect = await graphConnection.CheckConnectivity();

        if (!canConnect)
        {
            Log.Warning("IDP configuration Graph Connection failed. Invalid credentials or insufficient permissions");
            throw new InvalidArgumentException(ErrorCode.SettingsInvalidSAMLIdpGraphConnectionFailed, "Graph Credentials");
        }
    }

    /// <summary>
    /// Copies the view into a new IdentitySettings entity of the SAML type. CertificateBase64 is
    /// not set from the view; that field is handled by GetOrStoreSigningCertificate.
    /// </summary>
    private IdentitySettings GetSamlSettingsFromView(SAMLSettingsView samlSettingsView)
    {
        var samlSettings = new IdentitySettings
        {
            Enabled = samlSettingsView.Enabled,
            Name = samlSettingsView.Name,
            EntityId = samlSettingsView.EntityId,
            SSOLoginUrl = samlSettingsView.SsoLoginUrl,
            SSOLogoutUrl = samlSettingsView.SsoLogoutUrl,
            IDPSigningCertificateBase64 = samlSettingsView.CertificateFile.Content,
            IDPSigningCertificateFilename = samlSettingsView.CertificateFileName,
            Type = IDPSource.SAMLSettings.ToString(),
            AutoCreateGroups = samlSettingsView.AutoCreateGroups,
            MetadataUrl = samlSettingsView.MetadataUrl,
            //If a new metadata file is being sent, use the new file as the source of truth
            // otherwise use the existing source of metadata
            MetadataFileName = samlSettingsView.MetadataFile?.Name ?? samlSettingsView.MetadataFileName,
            
        };
        return samlSettings;
    }

    /// <summary>
    /// Builds the Graph client record for a settings id. A non-blank secret is encrypted before it
    /// is stored.
    /// </summary>
    private GraphApiClient MapSamlSettingsViewToGraphApiClient(SAMLSettingsView samlSettingsView, int identitySettingsId)
    {
        return new GraphApiClient
        {
            IdentitySettingsId = identitySettingsId,
            ClientId = samlSettingsView.GraphClientId,
            TenantId = samlSettingsView.GraphTenantId,
            // A blank secret stays blank, so an update keeps the stored secret.
            ClientSecret = string.IsNullOrWhiteSpace(samlSettingsView.GraphClientSecret.Secret) ? null : EncryptionService.Encrypt(samlSettingsView.GraphClientSecret.Secret)
        };
    }

    /// <summary>
    /// Prepares the signing certificate and initializes the client before building the SDK, the
    /// same order InitializeAsync uses. Exceptions propagate to EnableSamlSettingsAsync.
    /// </summary>
    private async Task RegisterSAML(ApplicationDbContext context, IdentitySettings samlSettings)
    {
        // SAML needs a certificate that can generate RSA signatures, otherwise IdentityModel would fail the connection.
        // Authentication API server only provides ES256 certificate for websocket.
        // Thus, will need to fetch and store a specific certificate for SAML
        string identityCertificate = await GetOrStoreSigningCertificate(samlSettings, context).ConfigureAwait(false);
        SAMLClientAPI.Initialize(identityCertificate);
        
        SAMLClientAPI.ConstructIdentitySDK(samlSettings);
        Log.Information("SAML re-registration successful");
    }
    
    private async Task DisableActiveIdpIfNonSaml(ApplicationDbContext context)
    {
        Log.Debug("Checking if active IDP is already SAML");
        var activeIdpSetting = await IdentityDatabaseService.GetActiveIDPSettingsAsync(context).ConfigureAwait(false);

        if (activeIdpSetting == null)
        {
            Log.Information("No IDP is currently active, nothing to disable");
            return;
        }

        if (activeIdpSetting.Type != IDPSource.SAMLSettings.ToString())
        {
            Log.Information("Disabling Non-SAML active IdP...");
            activeIdpSetting.Enabled = false;
            await IdentityDatabaseService.SaveSettingsAsync(context, activeIdpSetting).ConfigureAwait(false);
        }
    }
    
    /// <summary>
    /// Builds the identity SDK from the given settings and rejects null settings with an exception
    /// before calling the client.
    /// </summary>
    private void ConstructSdkAndResourceClient(IdentitySettings identitySettings)
    {
        if (identitySettings == null)
        {
            throw new Exception("IdentitySettings is null");
        }

        SAMLClientAPI.ConstructIdentitySDK(identitySettings);
    }
}
