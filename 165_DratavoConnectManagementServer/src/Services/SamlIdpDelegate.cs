/*
 * Acts as a SAML service provider through an ITfoxtec SAML2 authentication handler. It builds
 * signed login and logout requests for the identity provider, answers logout requests the provider
 * sends, and turns a posted login response into a UserIdentityInfo. The constructor derives the
 * server's endpoint URLs from the access URL and stores them in static fields;
 * ConstructIdentitySDK later reads the login URL from there as the response address. Each public
 * SAML method takes the handler by ref and first calls
 * ValidateAndConstructSaml2AuthenticationHandler, which creates the handler once if the caller's
 * reference is null. The caller keeps that handler between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Microsoft.Extensions.Primitives;
using Serilog;
using Dratavo.Connect.ManagementServer.DataStructures.ManagementServerEntities;
using Dratavo.Connect.ManagementServer.DataStructures.Permissions;
using Microsoft.IdentityModel.Tokens;
using Dratavo.Connect.ManagementServer.DataStructures.Authentication;
using ITfoxtec.Identity.Saml2;
using ITfoxtec.Identity.Saml2.Schemas;

namespace Dratavo.Connect.ManagementServer.Services
{
    public class SamlIdpDelegate
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared by all instances. It serializes lazy creation of the handler, and it keeps the
        /// write and read of the relay state in LoginRequest together, since that value sits on the
        /// handler's shared configuration.
        /// </summary>
        private static readonly object HandlerLock = new object();

        /// <summary>
        /// These endpoint URLs are static, so every construction of this class overwrites them for
        /// the whole process. ConstructIdentitySDK reads CONNECTIDENTITYLOGIN at call time, so a
        /// handler built before any instance exists would receive a null URL.
        /// </summary>
        public static string CONNECTBASE;
        public static string CONNECTIDENTITYLOGIN;
        public static string CONNECTIDENTITYLOGOUT;
        public static string CONNECTIDENTITYMETADATA;
        public static string CONNECTDCR;
        public static string CONNECTSCIMTOKEN;
        public static string CONNECTENTITYID;
        public static string CONNECTSCIMBASE;


        /// <summary>
        /// Each endpoint is the access URL joined to a fixed relative path. For example, a base of
        /// "srv" gives "srv/api/metadata" and "srv/token".
        /// </summary>
        public SamlIdpDelegate(IMsUrlService msUrlService)
        {
            var serverAccessUrl = msUrlService.GetServerAccessUrl();

            CONNECTBASE = serverAccessUrl;
            CONNECTENTITYID = ConcatURL(serverAccessUrl, "Connect_entity");
            CONNECTSCIMBASE = ConcatURL(serverAccessUrl, "api/scim/v2");
            CONNECTIDENTITYLOGIN = ConcatURL(serverAccessUrl, "api/identitylogin");
            CONNECTIDENTITYLOGOUT = ConcatURL(serverAccessUrl, "api/identitylogout");
            CONNECTIDENTITYMETADATA = ConcatURL(serverAccessUrl, "api/metadata");
            CONNECTDCR = ConcatURL(serverAccessUrl, "api/dcr/register");
            CONNECTSCIMTOKEN = ConcatURL(serverAccessUrl, "token");
        }

        /// <summary>
        /// Adds exactly one separator only when the base lacks a trailing slash: "srv" + "token"
        /// gives "srv/token", and "srv/" + "token" gives "srv/token". A slash at the start of
        /// urlMore is not removed, and a null urlBase throws.
        /// </summary>
        public static string ConcatURL(string urlBase, string urlMore)
        {
            if (urlBase.EndsWith("/"))
            {
                return urlBase + urlMore;
            }
            else
            {
                return urlBase + "/" + urlMore;
            }
        }

        /// <summary>
        /// Handles an IdP-initiated logout. It parses the posted logout request and builds the
        /// matching logout response for the HTTP-POST binding. It returns the auto-posting HTML
        /// together with the session index and issuer, so the caller can find which local session
        /// to end.
        /// </summary>
        public IdpLogoutRequestProcessedDto ProcessLogoutRequestFromIdp(
            ref ISaml2AuthenticationHandler saml2AuthenticationHandler,
            List<KeyValuePair<string, StringValues>> formData,
            IdentitySettings identitySettings,
            X509Certificate2 certificate,
            string entityId,
            bool extraLogging
            )
        {
            ValidateAndConstructSaml2AuthenticationHandler(ref saml2AuthenticationHandler, identitySettings, certificate, entityId);
            var incomingSamlLogOutRequest = saml2AuthenticationHandler.ReadSamlLogoutRequest(formData);

            // Verbose dump of every field of the parsed request, emitted only when the caller asks
            // for it.
            if (extraLogging)
            {
                Log.Debug($"request: {incomingSamlLogOutRequest}");
                Log.Debug($"Consent: " + incomingSamlLogOutRequest.Consent);
                Log.Debug($"Destination: {incomingSamlLogOutRequest.Destination}");
                Log.Debug($"id: {incomingSamlLogOutRequest.Id}");
                Log.Debug($"issue instant: {incomingSamlLogOutRequest.IssueInstant}");
                Log.Debug($"Issuer: " + incomingSamlLogOutRequest.Issuer);
                Log.Debug($"NameId: {incomingSamlLogOutRequest.NameId}");
                Log.Debug($"NotOnOrAfter: {incomingSamlLogOutRequest.NotOnOrAfter}");
                Log.Debug($"Reason: {incomingSamlLogOutRequest.Reason}");
                Log.Debug($"RelayState: " + incomingSamlLogOutRequest.RelayState);
                Log.Debug($"SessionIndex: " + incomingSamlLogOutRequest.SessionIndex);
                Log.Debug($"SignatureValidationCertificates: {incomingSamlLogOutRequest.SignatureValidationCertificates}");
                Log.Debug($"SPConfig: {incomingSamlLogOutRequest.SPConfig}");
                Log.Debug($"Version: " + incomingSamlLogOutRequest.Version);
                Log.Debug($"XmlDocument: {incomingSamlLogOutRequest.XmlDocument}");
            }

            // The response is built from the incoming request, so its InResponseTo and destination
            // follow that request.
            var responseComponents = saml2AuthenticationHandler.CreateSamlLogoutResponse(SamlBindingTypes.HttpPost, incomingSamlLogOutRequest);

            return new IdpLogoutRequestProcessedDto
            {
                NoJsHtml = responseComponents.Data,
                SessionIndex = incomingSamlLogOutRequest.SessionIndex,
                Issuer = incomingSamlLogOutRequest.Issuer
            };
        }

        /// <summary>
        /// Parses the provider's answer to a logout request that was sent from here. The parsed
        /// response is not used, and the method returns a fixed string.
        /// </summary>
        public string ProcessLogoutResponseFromIdp(
            ref ISaml2AuthenticationHandler saml2AuthenticationHandler,
            List<KeyValuePair<string, StringValues>> formData,
            IdentitySettings identitySettings,
            X509Certificate2 certificate,
            string entityId
            )
        {
            ValidateAndConstructSaml2AuthenticationHandler(ref saml2AuthenticationHandler, identitySettings, certificate, entityId);
            var idpLogoutResponse = saml2AuthenticationHandler.ReadSamlLogoutResponse(formData);
            return "redirect to logout page or something";
        }

        /// <summary>
        /// Starts an SP-initiated logout. The session index and NameID from the original login are
        /// put into a synthetic principal, because the handler builds the logout request from a
        /// principal's claims. The result is the HTML form that posts the request to the provider's
        /// single sign-out URL.
        /// </summary>
        public string LogoutRequest(
            ref ISaml2AuthenticationHandler saml2AuthenticationHandler,
            string sessionIndex,
            string nameId,
            IdentitySettings identitySettings,
            X509Certificate2 certificate,
            string entityId
        )
        {
            ValidateAndConstructSaml2AuthenticationHandler(ref saml2AuthenticationHandler, identitySettings, certificate, entityId);

            // The claim types used here, "SessionIndex" and the standard name identifier, must
            // match what the handler looks for; a null sessionIndex or nameId makes the Claim
            // constructor throw.
            var claimsPrincipal = new ClaimsPrincipal(new ClaimsIdentity(new List<Claim>() {
                    new Claim("SessionIndex", sessionIndex),
                    new Claim(ClaimTypes.NameIdentifier, nameId)
            }));

            var sdkLoginUrl = saml2AuthenticationHandler.CreateSamlLogoutRequest(SamlBindingTypes.HttpPost, claimsPrincipal);
            return sdkLoginUrl.Data;
        }

        /// <summary>
        /// Builds a signed AuthnRequest for the HTTP-POST binding and returns the HTML form data
        /// that sends the browser to the provider's login URL.
        /// </summary>
        public string LoginRequest(
            ref ISaml2AuthenticationHandler saml2AuthenticationHandler,
            string relayState,
            IdentitySettings identitySettings,
            X509Certificate2 certificate,
            string entityId
        )
        {
            ValidateAndConstructSaml2AuthenticationHandler(ref saml2AuthenticationHandler, identitySettings, certificate, entityId);

            // Providing '/' as the relay state will result in Windows Credential Manager errors and it shouldn't be used as a relaystate anyways, so just use an empty string instead
            lock (HandlerLock)
            {
                // Writing the relay state into the shared SPConfiguration and creating the request
                // happen under one lock. Without it, two concurrent logins could each send the
                // other's relay state.
                saml2AuthenticationHandler.SPConfiguration.RelayState = relayState == "/" ? string.Empty : relayState;

                var sdkLoginUrl = saml2AuthenticationHandler.CreateSamlRequest(SamlBindingTypes.HttpPost);
                return sdkLoginUrl.Data;
            }
        }

        /// <summary>
        /// Creates a new handler each time it is called. Requests use the email NameID format, are
        /// signed with the server's certificate, and that same certificate decrypts assertions.
        /// Provider responses are validated against the single certificate decoded from the
        /// settings.
        /// </summary>
        public Saml2AuthenticationHandler ConstructIdentitySDK(
            IdentitySettings identitySettings,
            X509Certificate2 certificate,
            string entityId
        )
        {
            Log.Debug("Constructing Identity SDK");
            var requestContext = new RequestContext(NameIdentifierFormats.Email);
            var issuerName = entityId;
            var loginResponseUrl = CONNECTIDENTITYLOGIN;
            // The issuer is the given entityId, and responses are expected at
            // CONNECTIDENTITYLOGIN. The algorithm URI selects RSA-SHA256 from XML-DSig.
            var spConfiguration = new ServiceProviderConfiguration(issuerName, new Uri(loginResponseUrl))
            {
                DecryptionCertificate = certificate,
                SignedAuthRequest = true,
                SigningCertificate = certificate,
                SigningAlgorithm = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256"
            };
            // A malformed Base64 value or certificate throws here and stops construction.
            // GetUserIdentityInfo, by contrast, catches the same failure.
            var bytes = Convert.FromBase64String(identitySettings.IDPSigningCertificateBase64);
            var idpCertificate = new X509Certificate2(bytes);
            var ssoConfiguration = new SsoConfiguration(new Uri(identitySettings.SSOLoginUrl), identitySettings.EntityId)
            {
                SingleSignoutUrl = new Uri(identitySettings.SSOLogoutUrl),
                SignatureValidationCertificates = [idpCertificate]
            };

            return new Saml2AuthenticationHandler(requestContext, spConfiguration, ssoConfiguration);
        }

        /// <summary>
        /// Validates a posted SAML login response and maps its claims onto a UserIdentityInfo.
        /// Audience must equal our entityId, issuer must equal the provider's configured EntityId,
        /// and the signing key is the provider certificate.
        /// </summary>
        public UserIdentityInfo GetUserIdentityInfo(
            ref ISaml2AuthenticationHandler saml2AuthenticationHandler,
            List<KeyValuePair<string, StringValues>> formData,
            string entityId,
            IdentitySettings identitySettings,
            X509Certificate2 certificate
        )
        {
            ValidateAndConstructSaml2AuthenticationHandler(ref saml2AuthenticationHandler, identitySettings, certificate, entityId);

            var tvp = new TokenValidationParameters();
            tvp.ValidAudience = entityId;
            tvp.ValidIssuer = identitySettings.EntityId;
            // If decoding the provider certificate fails, the error is only logged and validation
            // continues without IssuerSigningKey.
            try
            {
                var bytes = Convert.FromBase64String(identitySettings.IDPSigningCertificateBase64);
                var idpCertificate = new X509Certificate2(bytes);
                tvp.IssuerSigningKey = new X509SecurityKey(idpCertificate);
                tvp.ValidateIssuerSigningKey = true;
            }
            catch (Exception e)
            {
                Log.Error(e, "setting issuer signing key failed for IDP");
            }
            Log.Debug("tvp.ValidateAudience? {ValidateAudience}", tvp.ValidateAudience);
            Log.Debug("tvp.validateIssuer? {ValidateIssuer}", tvp.ValidateIssuer);
            Log.Debug("tvp.ValidateIssuerSigningKey? {ValidateIssuerSigningKey}", tvp.ValidateIssuerSigningKey);
            Log.Debug("tvp ValidAudience is {ValidAudience}", tvp.ValidAudience);
            Log.Debug("tvp.ValidIssuer is {ValidIssuer}", tvp.ValidIssuer);


            UserIdentity userIdentity = null;
            DateTime? samlExpirationTime = null;
            var idpIssuer = string.Empty;
            // Both identity extraction and expiry parsing read the same form data. Any failure in
            // GetUserIdentity is logged and rethrown, while the expiry helper logs its own errors
            // and returns a null expiry.
            try
            {
                userIdentity = saml2AuthenticationHandler.GetUserIdentity(formData, tvp);
                (samlExpirationTime, idpIssuer) = ExtractSamlSessionExpirationAndIssues(saml2AuthenticationHandler, formData);
            }
            catch (Exception e)
            {
                Log.Error(e, "Could not get IDP info from form data");
                throw;
            }

            // Group claims may carry comma-separated lists, and blank values are dropped. For
            // example, the claims "a,b" and "c" become the list a, b, c. Empty entries inside a
            // list, as in "a,,b", are kept.
            var groupExternalIds = userIdentity.Identity.Claims.Where(x =>
            {
                return x.Type == ClaimName.GroupIdRef.ToString() && !string.IsNullOrWhiteSpace(x.Value);
            }).ToList();


            // Returns the first claim whose type equals the enum name, or "" if there is none. A
            // missing last name therefore gives FullName "Ann " with a trailing space.
            string GetClaim(ClaimName claimName)
            {
                var claim = userIdentity.Identity.Claims.FirstOrDefault(x =>
                {
                    return x.Type == claimName.ToString();
                });
                if (claim == null) return "";
                return claim.Value;
            }
            // Unlike GetClaim, this has no fallback when the claim is absent.
            string GetClaimByString(string claimName)
            {
                var claim = userIdentity.Identity.Claims.FirstOrDefault(x =>
                {
                    return x.Type == claimName;
                });
                return claim.Value;
            }
            var groupIds = new List<string>();
            foreach (var s in groupExternalIds)
            {
                groupIds.AddRange(s.Value.Split(','));
            }

            // securityUser uses a nested object initializer without new. That sets properties on
            // the object the UserIdentityInfo already holds instead of replacing it.
            var ret = new UserIdentityInfo
            {
                allClaims = userIdentity.Identity.Claims.ToList(),
                relayState = userIdentity.RelayState,
                groupExternalIds = groupIds,
                sessionExpirationUtc = samlExpirationTime,

                securityUser =
                {
                    ExternalId = GetClaim(ClaimName.UserIdRef),
                    FullName = GetClaim(ClaimName.FirstName) + " " + GetClaim(ClaimName.LastName),
                    Email = GetClaim(ClaimName.Email),
                    UserName = GetClaim(ClaimName.UserName),
                    IsPasswordChangeRequired = false
                }
            };

            var idpSessionIndex = GetClaim(ClaimName.SessionIndex);

            // Records the provider's session index paired with its issuer, so a later logout
            // request can be matched to this login.
            ret.securityUser.IdpSessionIndexes.Add(new SecurityUserIdpSessionIndex
            {
                IdpSessionIndex = idpSessionIndex,
                Issuer = idpIssuer
            });
            ret.claimNameIdentifier = GetClaimByString(ClaimTypes.NameIdentifier);
            ret.claimSessionIndex = idpSessionIndex;

            return ret;
        }

        /// <summary>
        /// Static function that only uses its parameters to read the session expiration and issuer from the SAML response.
        /// </summary>
        private static (DateTime? NotOnOrAfterUtc, string idpIssuer) ExtractSamlSessionExpirationAndIssues(ISaml2AuthenticationHandler saml2AuthenticationHandler, List<KeyValuePair<string, StringValues>> formData)
        {
            // Starts empty, so a failure before the issuer is read still returns "" and not null.
            var idpIssuer = string.Empty;
            try
            {
                // Pulls the SAMLResponse field out of the posted form into the name-value shape
                // that Saml2PostBinding.Unbind reads.
                var samlResponseData = formData.ExrtactSamlResponseToNameValueCollection();
                if (samlResponseData == null)
                {
                    throw new ArgumentNullException(nameof(samlResponseData));
                }

                var binding = new Saml2PostBinding();
                var responseMessage = binding.Unbind(samlResponseData, "SAMLResponse");

                // Ensures a non-null, possibly empty certificate array before it is copied into
                // the list the response constructor takes.
                saml2AuthenticationHandler.SsoConfiguration.SignatureValidationCertificates ??= new List<X509Certificate2>().ToArray();
                var signCert = saml2AuthenticationHandler.SsoConfiguration.SignatureValidationCertificates.ToList();

                // This parses the response a second time, separately from GetUserIdentity. Its
                // only purpose is to read the issuer and the raw XML.
                var response = new Saml2AuthenticationResponse(responseMessage, signCert, saml2AuthenticationHandler.SPConfiguration);

                idpIssuer = response.Issuer;


                var namespaceMan = new XmlNamespaceManager(response.XmlDocument.NameTable);
                namespaceMan.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
                namespaceMan.AddNamespace("saml", "urn:oasis:names:tc:SAML:2.0:assertion");
                namespaceMan.AddNamespace("samlp", "urn:oasis:names:tc:SAML:2.0:protocol");
                namespaceMan.AddNamespace("xenc", "http://www.w3.org/2001/04/xmlenc#");
                // Looks for the AuthnStatement directly under the first Assertion in the Response.
                // If the assertion is encrypted or placed elsewhere, nothing is found and the
                // expiry is null.
                var authnStatement = response.XmlDocument.SelectSingleNode("/samlp:Response/saml:Assertion/saml:AuthnStatement", namespaceMan);
                var notOnOrAfter = authnStatement?.Attributes?["SessionNotOnOrAfter"]?.Value;
                if (!string.IsNullOrEmpty(notOnOrAfter))
                {
                    var nowUtc = DateTime.UtcNow;
                    // The value is read as xs:dateTime and converted to UTC, so it can be
                    // subtracted from UtcNow.
                    var samlUtc = XmlConvert.ToDateTime(notOnOrAfter, XmlDateTimeSerializationMode.Utc);
                    var diff = samlUtc - nowUtc;

                    // Caps the session at one day from now. For example, a SessionNotOnOrAfter 30
                    // hours ahead returns now + 24 hours, while one 8 hours ahead is returned
                    // unchanged. A value already in the past gives a negative diff and is returned
                    // as is.
                    if (diff > TimeSpan.FromDays(1))
                    {
                        if (Log.IsEnabled(Serilog.Events.LogEventLevel.Information))
                        {
                            Log.Information("SAML response expiration {SamlExpiration}({DurationTotalMinutes}m) exceeds 1 day, so 1 day will be used as a connect authentication token expiration", samlUtc, diff.TotalMinutes);
                        }

                        return (nowUtc.AddDays(1), idpIssuer);
                    }

                    if (Log.IsEnabled(Serilog.Events.LogEventLevel.Information))
                    {
                        Log.Information("SAML response expiration {SamlExpiration}({DurationTotalMinutes}m)", samlUtc, diff.TotalMinutes);
                    }

                    return (samlUtc, idpIssuer);
                }

                // No SessionNotOnOrAfter attribute means no expiry is reported, and the caller
                // receives null.
                return (null, idpIssuer);
            }
            catch (Exception e)
            {
                // Any parsing or binding error gives a null expiry plus whatever issuer was read
                // so far. The error is not passed to GetUserIdentityInfo.
                Log.Error(e, "Could not extract SAML expiration due to an error");
                return (null, idpIssuer);
            }
        }

        /// <summary>
        /// Lazily creates the handler in the caller's ref slot. Once the slot is set, it is never
        /// rebuilt, so later changes to identitySettings, certificate or entityId have no effect on
        /// it.
        /// </summary>
        private void ValidateAndConstructSaml2AuthenticationHandler(
            ref ISaml2AuthenticationHandler saml2AuthenticationHandler,
            IdentitySettings identitySettings,
            X509Certificate2 certificate,
            string entityId
        )
        {
            // Single-check optimization before locking
            if (saml2AuthenticationHandler != null) return;
            lock (HandlerLock)
            {
                // Double-check after locking to avoid threads that before that passed the first check if the first check was not performed in a lock
                if (saml2AuthenticationHandler == null)
                {
                    Log.Information("Found Identity SAML2 Authentication Handler to be null.");
                    // The assignment writes through ref into the caller's storage, so the new
                    // handler persists beyond this call.
                    saml2AuthenticationHandler = ConstructIdentitySDK(
                        identitySettings,
                        certificate,
                        entityId
                    );
                }
            }
        }
    }
}
