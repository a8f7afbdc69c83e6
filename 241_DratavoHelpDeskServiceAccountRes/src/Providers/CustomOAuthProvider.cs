/*
 * Implements the OWIN OAuth authorization server callbacks for the help desk account service,
 * handing user authentication to a remote service through McPublicServiceClient and turning the
 * JSON web token it returns into a claims-based AuthenticationTicket. AuthorizeEndpoint picks a
 * grant type, per request host when native log-on is enabled and otherwise from configuration, and
 * redirects either to the MC authorize URL or to the ValraNix authorize page.
 * GrantAuthorizationCode, GrantResourceOwnerCredentials and GrantRefreshToken each obtain an MC
 * token and pass it to CreateAuthenticationTicket. That method applies the token to the MC
 * connection, reads user info and group memberships, and builds feature, service, group and role
 * claims. Client validation accepts the configured ValraNix client ID and, while the ApiClients
 * feature toggle is on, API clients registered with readOnlyApiClientProvider.
 */
namespace Dratavo.HelpDesk.Service.Account.RestApi.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Security;
    using System.Security.Claims;
    using System.Threading.Tasks;

    using Microsoft.Owin.Security;
    using Microsoft.Owin.Security.OAuth;
    using Microsoft.Owin.Security.Provider;
    using Unity;

    using Framework.Client.Connection;
    using Framework.Client.MobiControl;
    using Framework.Client.Providers;
    using Framework.Configuration;
    using Framework.Configuration.Providers;
    using Framework.Core;
    using Framework.Security;
    using Framework.Security.Clients;
    using Framework.Security.Extensions;
    using Framework.Security.Models;
    using Framework.UsageStatistics;
    using Service.Account.Database.Interface;
    using Service.Contracts.Account;
    using Service.Contracts.Group;
    using Service.Contracts.UserInfo;
    using Properties;
    using log4net;

    /// <summary>
    /// OAuth server provider whose overrides the OWIN middleware calls in turn: client
    /// authentication, then a grant, or redirect URI validation followed by the authorize endpoint.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Not applicable to the OAuthProvider")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class CustomOAuthProvider
        : OAuthAuthorizationServerProvider
    {
        /// <summary>
        /// The value "code" serves two purposes: it is the grant type for the authorization code
        /// flow, and it is the key GrantAuthorizationCode reads from the ticket properties to get
        /// the authorization code.
        /// </summary>
        private const string CodeGrantType = "code";
        /// <summary>
        /// Grant type for the resource owner password flow; AuthorizeEndpoint sends these users to
        /// the ValraNix authorize page instead of the MC authorize URL.
        /// </summary>
        private const string PasswordGrantType = "password";
        private static readonly ILog Log = LogManager.GetLogger(typeof(CustomOAuthProvider));
        /// <summary>
        /// Read-only lookup of registered API clients by client ID; secret checks, redirect URI
        /// checks and refresh-time client checks all go through it.
        /// </summary>
        private readonly IReadOnlyApiClientProvider readOnlyApiClientProvider;
        /// <summary>
        /// Only stores the injected dependencies. The user info, group and token generator
        /// dependencies are exposed as public settable properties, so they can be replaced after
        /// construction.
        /// </summary>
        public CustomOAuthProvider(OAuthConfigSection authConfig, IRestApiConfig mcApiConfig, IUsageStatisticsLogger usageStatistics, IUserInfoService userInfoService, IGroupService groupService, ITokenGenerator tokenGenerator, IUnityContainer container, IClientsDataProvider clientsDataProvider, IReadOnlyApiClientProvider readOnlyApiClientProvider)
        {
            Log.TraceBegin();
            McApiConfig = mcApiConfig;
            AuthConfig = authConfig;
            UsageStatistics = usageStatistics;
            UserInfoService = userInfoService;
            GroupService = groupService;
            TokenGenerator = tokenGenerator;
            ClientsDataProvider = clientsDataProvider;
            Container = container;
            this.readOnlyApiClientProvider = readOnlyApiClientProvider;
            Log.TraceEnd();
        }
        /// <summary>
        /// Called during ticket creation with a help desk token built from the partial identity, to
        /// look up the caller's reporter record.
        /// </summary>
        public IUserInfoService UserInfoService { get; set; }

        /// <summary>
        /// Queried only while the "Groups" feature toggle is on, to get the group IDs for the
        /// GroupId claim.
        /// </summary>
        public IGroupService GroupService { get; set; }

        public ITokenGenerator TokenGenerator { get; set; }

        private OAuthConfigSection AuthConfig { get; set; }

        /// <summary>
        /// Resolves the registered IConfigurationProvider instances. Group configuration and the
        /// native log-on flag are read from the first of these, or from the one whose GroupId
        /// matches.
        /// </summary>
        private IUnityContainer Container { get; set; }

        private IRestApiConfig McApiConfig { get; set; }

        private IUsageStatisticsLogger UsageStatistics { get; set; }

        private IClientsDataProvider ClientsDataProvider { get; set; }

        /// <summary>
        /// Reads client credentials from the Basic authorization header and falls back to form
        /// fields if the header is missing. The client is marked validated only if
        /// ValidateClientInformation returns true; that method sets any error on the context
        /// itself.
        /// </summary>
        public override Task ValidateClientAuthentication(OAuthValidateClientAuthenticationContext context)
        {
            Log.TraceBegin();
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            try
            {
                string clientId, clientSecret;

                // If both lookups fail, clientId and clientSecret stay null.
                // ValidateClientInformation then reads context.ClientId and receives the null
                // secret.
                if (!context.TryGetBasicCredentials(out clientId, out clientSecret))
                {
                    context.TryGetFormCredentials(out clientId, out clientSecret);
                }

                // Blocks on the async check because this override returns an already completed
                // task instead of awaiting.
                if (ValidateClientInformation(context, clientSecret).Result)
                {
                    context.Validated();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // Rethrown after logging, so unexpected failures reach the OWIN pipeline instead
                // of becoming an OAuth error response.
                throw;
            }

            Log.TraceEnd();
            return Task.FromResult<object>(null);
        }

        /// <summary>
        /// Exchanges the posted user name and password for an MC token. When a token comes back, it
        /// validates the context with a ticket tagged with the password grant type. Known failure
        /// types become OAuth errors instead of exceptions.
        /// </summary>
        public override Task GrantResourceOwnerCredentials(OAuthGrantResourceOwnerCredentialsContext context)
        {
            Log.TraceBegin();
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            try
            {
                Log.DebugFormat("Authenticating against MobiControl instance at {0}", McApiConfig.BaseUri ?? "[null]");

                var mcService = new McPublicServiceClient(McApiConfig);
                // Waiting on .Result wraps any failure in an AggregateException. That is why the
                // REST failure below is recognised through InnerException and not caught directly.
                var token = mcService.RequestToken(AuthConfig.MobiControlClient, context.UserName, context.Password).Result;

                if (token != null)
                {
                    // The user name passed here is replaced inside CreateAuthenticationTicket by
                    // the name the MC user info returns.
                    AuthenticationTicket ticket = CreateAuthenticationTicket(context, context.UserName, context.ClientId, token, mcService, AuthConfig.ValraNixProvider.AllowAccessToAllServices, PasswordGrantType);
                    context.Validated(ticket);
                }
            }
            catch (AggregateException ae)
            {
                // A RestRequestException from the token request is reported as
                // invalid_credentials, for example when the password is wrong.
                if (ae.InnerException is RestRequestException)
                {
                    context.SetError("invalid_credentials", Resources.Authorization_InvalidCredentials);
                    Log.Error(ae);
                }
            }
            catch (PublicSecurityException pse)
            {
                // Raised by CreateAuthenticationTicket when the MC user info has no name.
                context.SetError("mc_not_registered", Resources.Error_MCNotRegistered);
                Log.Error(pse);
            }
            catch (SecurityException se)
            {
                context.SetError("not_authorized", Resources.Authorization_NotAuthorized);
                Log.Error(se);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                throw;
            }

            Log.TraceEnd();
            return Task.FromResult(0);
        }

        /// <summary>
        /// When the ApiClients toggle is off, every redirect URI is accepted. When it is on, the
        /// ValraNix client passes, and any other client must have a redirect URI registered through
        /// readOnlyApiClientProvider.
        /// </summary>
        public override async Task ValidateClientRedirectUri(OAuthValidateClientRedirectUriContext context)
        {
            Log.TraceBegin();
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (FeatureToggles.IsEnabled("ApiClients"))
            {
                try
                {
                    if (await IsValidClientRedirectUri(context))
                    {
                        context.Validated();
                    }
                    else
                    {
                        context.SetError("apiClient_noRedirectUri", Resources.Error_NoRedirectUri);
                    }
                }
                catch (NotFoundException)
                {
                    context.SetError("invalid_clientId", Resources.Authorization_ClientIdNotSet);
                }
                catch (ArgumentNullException)
                {
                    context.SetError("invalid_clientId", Resources.Authorization_ClientIdNotSet);
                }
            }
            else
            {
                context.Validated();
            }

            Log.TraceEnd();
        }

        /// <summary>
        /// Builds the state string carried through the external log-on, chooses the grant type, and
        /// redirects the browser. Both supported branches complete the request, so the base call
        /// only runs after the response has been set.
        /// </summary>
        public override Task AuthorizeEndpoint(OAuthAuthorizeEndpointContext context)
        {
            Log.TraceBegin();
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            string redirectUriState = string.Empty;
            if (context.Request.Query.Any(q => q.Key == "state"))
            {
                redirectUriState = context.Request.Query["state"];
            }

            if (FeatureToggles.IsEnabled("ApiClients"))
            {
                var clientId = string.Empty;

                if (context.Request.Query.Any(q => q.Key == "client_id"))
                {
                    clientId = context.Request.Query["client_id"];
                }

                // Wraps the caller's state so the client ID survives the round trip. Example:
                // client_id=abc with state=xyz gives "client_id=abc&inner_state=xyz"; with no
                // state it gives "client_id=abc".
                redirectUriState = "client_id=" + clientId + (redirectUriState.IsNullOrEmpty() ? string.Empty : "&inner_state=" + redirectUriState);
            }

            var host = context.Request.Host;
            var requestHost = host.ToString();
            Log.Info(string.Format(CultureInfo.InvariantCulture, "Request Host Name: {0}", requestHost));

            // With native log-on enabled, the grant type comes from the client whose domain name
            // matches the request host. An empty result, or native log-on being disabled, falls
            // back to the configured MC client grant type.
            string grantType = GetConfigurationProvider().ReadConfiguration<NativeLogOnConfig>().Enabled ? GetGrantTypeByNameAsync(requestHost).Result : string.Empty;

            if (string.IsNullOrEmpty(grantType))
            {
                grantType = AuthConfig.MobiControlClient.GrantType;
            }

            switch (grantType)
            {
                case CodeGrantType:
                    {
                        try
                        {
                            var mcService = new McPublicServiceClient(McApiConfig);
                            // The MC authorize URL carries redirectUriState, so the state composed
                            // above returns with the authorization code.
                            var redirectUrl = mcService.GetAuthorizeUrl(AuthConfig.MobiControlClient, redirectUriState);
                            context.Response.Redirect(redirectUrl);
                            context.RequestCompleted();
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                            throw;
                        }
                        break;
                    }

                case PasswordGrantType:
                    {
                        var redirectUrl = AuthConfig.ValraNixProvider.AuthorizeRedirectUri;
                        if (!string.IsNullOrWhiteSpace(redirectUriState))
                        {
                            // The state is escaped as a single query value, so
                            // "client_id=abc&inner_state=xyz" becomes
                            // "client_id%3Dabc%26inner_state%3Dxyz" and is not split into separate
                            // parameters.
                            redirectUrl += "?redirectUrl=" + Uri.EscapeDataString(redirectUriState);
                        }

                        context.Response.Redirect(redirectUrl);
                        context.RequestCompleted();
                        break;
                    }

                default:
                    // Any grant type other than "code" or "password", including an empty one left
                    // after the fallback, stops the authorize request.
                    throw new InvalidOperationException("Unsupported Grant Type specified in MC OAuth2 Client Configuration");
            }

            Log.TraceEnd();
            return base.AuthorizeEndpoint(context);
        }

        /// <summary>
        /// Exchanges the authorization code stored in the ticket properties for an MC token and
        /// issues a ticket for the client_id stored alongside it. A missing "code" or "client_id"
        /// key throws, and the general catch logs and rethrows it.
        /// </summary>
        public override Task GrantAuthorizationCode(OAuthGrantAuthorizationCodeContext context)
        {
            Log.TraceBegin();
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            try
            {
                Log.DebugFormat("Authenticating against MobiControl instance at {0}", this.McApiConfig.BaseUri ?? "[null]");

                var authCode = context.Ticket.Properties.Dictionary[CodeGrantType];
                var mcService = new McPublicServiceClient(this.McApiConfig);
                var token = mcService.RequestToken(this.AuthConfig.MobiControlClient, authCode).Result;

                if (token != null)
                {
                    var clientId = context.Ticket.Properties.Dictionary["client_id"];
                    // An empty user name is passed because CreateAuthenticationTicket takes the
                    // name from the MC user info.
                    var ticket = this.CreateAuthenticationTicket(context, string.Empty, clientId, token, mcService, this.AuthConfig.ValraNixProvider.AllowAccessToAllServices, CodeGrantType);

                    context.Validated(ticket);
                }
            }
            catch (PublicSecurityException pse)
            {
                context.SetError("mc_not_registered", Resources.Error_MCNotRegistered);
                Log.Error("Public Security Exception Encountered", pse);
            }
            catch (SecurityException se)
            {
                context.SetError("not_authorized", Resources.Authorization_NotAuthorized);
                Log.Error("Security Exception Encountered", se);
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected Error Occurred while Granting Authorization Code", ex);
                throw;
            }

            Log.TraceEnd();
            return Task.FromResult<object>(null);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Class coupling is not currently impacting maintainability")]
        public override Task GrantRefreshToken(OAuthGrantRefreshTokenContext context)
        {
            Log.TraceBegin();
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            try
            {
                if (FeatureToggles.IsEnabled("ApiClients"))
                {
                    // A client ID check failure is turned into a SecurityException, which the
                    // catch below reports as not_authorized. ValidateClientId has already set
                    // invalid_clientId on the context before that.
                    if (!ValidateClientId(context).Result)
                    {
                        throw new SecurityException("client Id");
                    }
                }

                Log.DebugFormat("Authenticating against MobiControl instance at {0}", McApiConfig.BaseUri ?? "[null]");

                var refreshToken = context.Ticket.Properties.Dictionary["refresh_token"];
                var mcService = new McPublicServiceClient(McApiConfig);
                JsonWebTokenResponse token = mcService.RequestToRefreshToken(AuthConfig.MobiControlClient, refreshToken).Result;
                var requestHost = context.Request.Host.ToString();

                // The default grant type is the configured MC client grant type, or "code" when
                // that setting is empty.
                string mcGrantType = string.IsNullOrEmpty(AuthConfig.MobiControlClient.GrantType) ? CodeGrantType : AuthConfig.MobiControlClient.GrantType;

                if (GetConfigurationProvider().ReadConfiguration<NativeLogOnConfig>().Enabled)
                {
                    var grantType = context.Ticket.Identity.FindFirst(claim => claim.Type.Equals("MCGrantType", StringComparison.Ordinal));
                    if (grantType != null)
                    {
                        mcGrantType = grantType.Value;
                    }
                    else
                    {
                        // Used for tickets issued without an MCGrantType claim. If no client
                        // domain matches the host, the claim written to the new ticket is an empty
                        // string.
                        mcGrantType = GetGrantTypeByNameAsync(requestHost).Result;
                    }
                }

                if (token != null)
                {
                    var clientId = context.Ticket.Properties.Dictionary["client_id"];
                    var ticket = this.CreateAuthenticationTicket(context, string.Empty, clientId, token, mcService, AuthConfig.ValraNixProvider.AllowAccessToAllServices, mcGrantType);

                    context.Validated(ticket);
                }
            }
            catch (PublicSecurityException pSex)
            {
                context.SetError("mc_not_registered", Resources.Error_MCNotRegistered);
                Log.Error(pSex);
            }
            catch (SecurityException ex)
            {
                context.SetError("not_authorized", Resources.Authorization_NotAuthorized);
                Log.Error(ex);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                throw;
            }

            Log.TraceEnd();
            return Task.FromResult(0);
        }
        /// <summary>
        /// Returns the GrantType of the first client, in provider order, whose DomainName appears
        /// anywhere in the host name, ignoring case. Example: host "alpha.host:8443" and a client
        /// domain "ALPHA" give that client's grant type. A null or empty host, or no match, gives
        /// an empty string.
        /// </summary>
        public async Task<string> GetGrantTypeByNameAsync(string hostName)
        {
            string tenantGrantType = string.Empty;
            if (!string.IsNullOrEmpty(hostName))
            {
                IEnumerable<ClientsData> clients = await ClientsDataProvider.GetAllAsync();

                foreach (var client in clients)
                {
                    if (hostName.ToUpper().Contains(client.DomainName.ToUpper()))
                    {
                        tenantGrantType = client.GrantType;
                        break;
                    }
                }
            }
            return tenantGrantType;
        }
        /// <summary>
        /// Builds a comma-separated list of the GroupId values of those configuration providers
        /// whose configured Administrator or Technician group name, chosen by groupType, is one of
        /// the user's MC groups. Example: matches in providers 1 and 3 produce "1,3," and then
        /// "1,3". No match produces an empty string.
        /// </summary>
        private string GetMCGroupMemberships(string userName, IMcPublicService mcService, McGroupType groupType)
        {
            IEnumerable<Framework.Client.MobiControl.Models.MobiControlUserGroup> userGroups = new List<Framework.Client.MobiControl.Models.MobiControlUserGroup>();
            var groupNums = string.Empty;

            try
            {
                userGroups = mcService.GetGroupsByUserName(userName).Result;
            }
            catch (RestRequestException rrex)
            {
                if (rrex.StatusCode == System.Net.HttpStatusCode.Forbidden)
                {
                    Log.Error("User is not authorized to retrieve user group infomation", rrex);
                }
                else
                {
                    Log.Error("Request to MobiControl failed", rrex);
                }
            }
            foreach (var cp in Container.Resolve<IEnumerable<IConfigurationProvider>>())
            {
                MCGroupConfig config = cp.ReadConfiguration<MCGroupConfig>();
                string groupName = string.Empty;
                switch (groupType)
                {
                    case McGroupType.Administrator:
                        groupName = config.Administrator;
                        break;
                    case McGroupType.Technician:
                        groupName = config.Technician;
                        break;
                    default:
                        break;
                }

                if (userGroups.Any(group => string.Equals(group.GroupName, groupName, StringComparison.OrdinalIgnoreCase)))
                {
                    groupNums = groupNums + cp.GroupId.ToString() + ",";
                }
            }

            // Removes the single trailing comma left by the loop.
            if (groupNums.Length > 0 && groupNums[groupNums.Length - 1] == ',')
            {
                groupNums = groupNums.Remove(groupNums.Length - 1);
            }


            return groupNums;
        }

        /// <summary>
        /// Returns whether any of the user's MC groups has the given name, ignoring case. Logged
        /// failures leave the list empty, so an error counts as not being a member.
        /// </summary>
        private static bool IsGroupMember(string userName, IMcPublicService mcService, string userGroup)
        {
            Log.TraceBegin();
            IEnumerable<Framework.Client.MobiControl.Models.MobiControlUserGroup> userGroups = new List<Framework.Client.MobiControl.Models.MobiControlUserGroup>();

            try
            {
                userGroups = mcService.GetGroupsByUserName(userName).Result;
            }
            catch (RestRequestException rrex)
            {
                if (rrex.StatusCode == System.Net.HttpStatusCode.Forbidden)
                {
                    Log.Error("User is not authorized to retrieve user group infomation", rrex);
                }
                else
                {
                    Log.Error("Request to MobiControl failed", rrex);
                }
            }
            catch (AggregateException ae)
            {
                Log.Error("Unexpected or Unsupported application user group content returned by MobiControl", ae);
            }
            var isGroupMember = userGroups.Any(group => string.Equals(group.GroupName, userGroup, StringComparison.OrdinalIgnoreCase));
            Log.TraceEnd();
            return isGroupMember;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Class coupling does not impact maintainability of this method")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "The call to the Reporter Service - whether successful or not - should never result in a user's failed login")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Temporary change until client is updated")]
        private AuthenticationTicket CreateAuthenticationTicket<T>(BaseContext<T> context, string userName, string clientId, JsonWebTokenResponse webToken, IMcPublicService mcService, bool allowAccessToAllServices, string mcGrantType)
        {
            Log.TraceBegin();

            Log.Debug("Requesting MobiControl Session ID and user name");

            mcService.Connection.ApplyToken(webToken.Token);

            var mcUserInfo = mcService.GetOAuthUserInfo().Result;
            // The formatted session cookie is stored as a claim, written as a Set-Cookie header,
            // and logged with usage statistics.
            var mcSessionCookie = mcUserInfo.McSessionId.FormatMobiControlSessionCookie();

            userName = mcUserInfo.Name;

            if (userName == null)
            {
                Log.Error("No username provided, indicates that MobiControl is not registered");
                // Callers turn this into the mc_not_registered error.
                throw new PublicSecurityException();
            }

            Log.Debug("Assigning MobiControl authorization claims for the authenticated user");

            // Example: ExpiresInSeconds of 3600 sets the expiration claim one hour from now,
            // written in UTC in RFC 1123 format ("r").
            var expires = DateTime.Now.AddSeconds(webToken.ExpiresInSeconds);
            var identity = new ClaimsIdentity("JWT");

            var mcFullUserName = mcUserInfo.Name;
            if (!mcUserInfo.Domain.IsNullOrEmpty())
            {
                identity.AddClaim(new Claim("MobiControlUserDomain", mcUserInfo.Domain));
                // The domain-qualified name "DOMAIN\name" is what all MC group lookups below use;
                // without a domain, the bare name is used. The MobiControlUserDomain claim is
                // always present, even if empty.
                mcFullUserName = mcUserInfo.Domain + @"\" + mcUserInfo.Name;
            }
            else
            {
                identity.AddClaim(new Claim("MobiControlUserDomain", string.Empty));
            }

            identity.AddClaim(new Claim(ClaimTypes.Name, userName ?? string.Empty));
            identity.AddClaim(new Claim("http://schemas.microsoft.com/ws/2008/06/identity/claims/expiration", expires.ToUniversalTime().ToString("r", CultureInfo.InvariantCulture)));
            identity.AddClaim(new Claim("MobiControlAuthToken", webToken.Token));
            identity.AddClaim(new Claim("MobiControlSessionId", mcSessionCookie));
            identity.AddClaim(new Claim("Feature", "HelpDeskWebConsoleAccess"));

            if (GetConfigurationProvider().ReadConfiguration<NativeLogOnConfig>().Enabled)
            {
                // Stored so a later GrantRefreshToken can reuse the grant type without looking up
                // the host again.
                identity.AddClaim(new Claim("MCGrantType", mcGrantType));
            }

            // Add the MobiControl session cookie to the response
            context.Response.Headers.Append("Set-Cookie", string.Format(CultureInfo.InvariantCulture, "{0}; Path=/; HttpOnly; Secure", mcSessionCookie));

            if (!identity.HasClaim("Feature", "HelpDeskWebConsoleAccess"))
            {
                throw new SecurityException(Resources.Authorization_NotAuthorized);
            }

            // The authenticated user is a HelpDesk system administrator. Give them access to
            // all other HelpDesk features.
            var isSystemAdministrator = IsSystemAdministrator(mcFullUserName, mcService);

            // The system administrator check uses the SystemAdministrator group from the first
            // configuration provider.
            if (isSystemAdministrator)
            {
                identity.AddClaim(new Claim("Feature", "ViewAnyTicket"));
                identity.AddClaim(new Claim("Feature", "EditAnyTicket"));
            }

            // Add features to support the creation of tickets.
            Log.Debug("Assigning HelpDesk authorization claims for the authenticated user");
            // Every authenticated user receives the CreateTicket and EditReporter features.
            identity.AddClaim(new Claim("Feature", "CreateTicket"));
            identity.AddClaim(new Claim("Feature", "EditReporter"));
            // This configuration switch grants blanket Service claims regardless of the user's
            // groups.
            if (allowAccessToAllServices)
            {
                Log.Warn("oAuthConfig > valraNixClient > allowAccessToAllServices is true. Granting access to all services");
                identity.AddClaim(new Claim("Service", "Account"));
                identity.AddClaim(new Claim("Service", "Activity"));
                identity.AddClaim(new Claim("Service", "Attachment"));
                identity.AddClaim(new Claim("Service", "Email"));
                identity.AddClaim(new Claim("Service", "Account"));
                identity.AddClaim(new Claim("Service", "Watcher"));
                identity.AddClaim(new Claim("Service", "Group"));
                identity.AddClaim(new Claim("Service", "RemoteControl"));
            }

            bool isGroupAdmin;
            bool isGroupTech;
            Claim userRoleClaim;

            try
            {
                // The help desk token reflects only the claims added up to this point, so later
                // claims such as GroupId are not in it.
                var token = TokenGenerator.GenerateHelpDeskToken(identity);
                UserInfoService.Connection.ApplyToken(token);
                UserInfoModel reporter = UserInfoService.GetCurrentUser().Result;
                if (reporter != null)
                {
                    // The UserId claim is added only when the reporter lookup succeeds. Failures
                    // are logged so that login still succeeds.
                    identity.AddClaim(new Claim("UserId", reporter.UserInfoId.ToString()));
                }
            }
            catch (RestRequestException rre)
            {
                Log.Error("Failed to get the user's Reporter ID from the Reporter Service", rre);
            }
            catch (Exception ex)
            {
                Log.Error("An unexpected exception was thrown while getting the user's Reporter ID", ex);
            }
                    
            isGroupAdmin = false;
            isGroupTech = false;

            // With the Groups toggle on, memberships cover every configured group. If anything in
            // this block throws, the error is logged, and the admin or technician flags already
            // set are kept.
            if (FeatureToggles.IsEnabled("Groups"))
            {
                try
                {
                    var token = TokenGenerator.GenerateHelpDeskToken(identity);
                    GroupService.Connection.ApplyToken(token);
                    var groups = GroupService.GetGroups().Result;

                    if (groups != null)
                    {
                        // Example: groups with IDs 2 and 5 give the GroupId claim "2,5".
                        identity.AddClaim(new Claim("GroupId", string.Join(",", groups.Select(s => s.GroupId))));
                    }

                    // Add group information
                    string groupsIdAdminRights = this.GetMCGroupMemberships(mcFullUserName, mcService, McGroupType.Administrator);
                    // GroupAdmin and GroupTechnician are always added in this branch, possibly as
                    // empty strings. Only a non-empty list sets the matching flag.
                    identity.AddClaim(new Claim("GroupAdmin", groupsIdAdminRights));
                    isGroupAdmin = !string.IsNullOrEmpty(groupsIdAdminRights);

                    string groupsIdTechRights = this.GetMCGroupMemberships(mcFullUserName, mcService, McGroupType.Technician);
                    identity.AddClaim(new Claim("GroupTechnician", groupsIdTechRights));
                    isGroupTech = !string.IsNullOrEmpty(groupsIdTechRights);
                    
                    var config = Container.Resolve<IEnumerable<IConfigurationProvider>>().First().ReadConfiguration<MCGroupConfig>();
                    if (IsGroupMember(mcFullUserName, mcService, config.SystemAdministrator))
                    {
                        identity.AddClaim(new Claim("SystemAdmin", "true"));
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("An unexpected exception was thrown while getting the user's Group ID", ex);
                }
            }
            else
            {
                // With Groups off, everything maps to group 1. Group configuration comes from the
                // provider whose GroupId is 1, and First throws if there is none. This branch has
                // no try block, so an MC failure here fails the login.
                identity.AddClaim(new Claim("GroupId", 1.ToString(CultureInfo.InvariantCulture)));
                IEnumerable<Framework.Client.MobiControl.Models.MobiControlUserGroup> userGroups = mcService.GetGroupsByUserName(mcFullUserName).Result;

                identity.AddClaim(new Claim("GroupId", 1.ToString(CultureInfo.InvariantCulture)));
                var config = Container.Resolve<IEnumerable<IConfigurationProvider>>().Where(cp => cp.GroupId == 1).First().ReadConfiguration<MCGroupConfig>();
                
                if (userGroups.Any(group => string.Equals(group.GroupName, config.Administrator, StringComparison.OrdinalIgnoreCase)))
                {
                    identity.AddClaim(new Claim("GroupAdmin", 1.ToString(CultureInfo.InvariantCulture)));
                    // In this single-group mode, being in the configured Administrator group also
                    // grants SystemAdmin.
                    identity.AddClaim(new Claim("SystemAdmin", "true"));
                    isGroupAdmin = true;
                }

                if (userGroups.Any(group => string.Equals(group.GroupName, config.Technician, StringComparison.OrdinalIgnoreCase)))
                {
                    identity.AddClaim(new Claim("GroupTechnician", 1.ToString(CultureInfo.InvariantCulture)));
                    isGroupTech = true;
                }

            }

            // User has been identified as a group administrator or technician and may not already have these claims
            if (isGroupAdmin || isGroupTech)
            {
                if (!identity.HasClaim("Feature", "EditAnyTicket"))
                {
                    identity.AddClaim(new Claim("Feature", "EditAnyTicket"));
                }

                if (!identity.HasClaim("Feature", "ViewAnyTicket"))
                {
                    identity.AddClaim(new Claim("Feature", "ViewAnyTicket"));
                }
            }

            userRoleClaim = identity.Claims.SingleOrDefault(claim => claim.Type == ClaimTypes.Role);

            // Add a role Claim
            string role = "User";

            // Administrator takes precedence over Technician. Example: a user who is a group
            // technician but not an admin or system admin gets "Technician".
            if (isSystemAdministrator || isGroupAdmin)
            {
                role = "Administrator";
            }
            else if (isGroupTech)
            {
                role = "Technician";
            }

            // No role claim is written for plain users; only Administrator or Technician roles
            // appear.
            if (role != "User")
            {
                if (userRoleClaim?.Value != role)
                {
                    // if claim present, but something changed during this login, then remove before updating
                    if (userRoleClaim != null)
                    {
                        identity.RemoveClaim(userRoleClaim);
                    }
                    identity.AddClaim(new Claim(ClaimTypes.Role, role));
                }
            }

            UsageStatistics.LogAccess(userName, role, mcSessionCookie);

            // Finally create an access token for the connected user
            var properties = new AuthenticationProperties(new Dictionary<string, string>
            {
                {
                    "audience", clientId
                },
                {
                    "refresh_token", webToken.RefreshToken
                }
            });

            Log.TraceEnd();
            return new AuthenticationTicket(identity, properties);
        }

        /// <summary>
        /// Only the first configuration provider's SystemAdministrator group name is consulted.
        /// </summary>
        private bool IsSystemAdministrator(string userName, IMcPublicService mcService)
        {
            var config = Container.Resolve<IEnumerable<IConfigurationProvider>>().First().ReadConfiguration<MCGroupConfig>();
            return IsGroupMember(userName, mcService, config.SystemAdministrator);
        }

        /// <summary>
        /// Returns the first resolved provider; First throws if none are registered.
        /// AuthorizeEndpoint, GrantRefreshToken and CreateAuthenticationTicket read
        /// NativeLogOnConfig through it.
        /// </summary>
        private IConfigurationProvider GetConfigurationProvider()
        {
            return Container.Resolve<IEnumerable<IConfigurationProvider>>().First();
        }

        /// <summary>
        /// Decides whether the client may authenticate, and sets the OAuth error on the context
        /// itself for every rejection path. A null client ID is rejected, and the configured
        /// ValraNix client ID is always accepted. Other IDs are checked as API clients when the
        /// ApiClients toggle is on and rejected when it is off.
        /// </summary>
        private async Task<bool> ValidateClientInformation(OAuthValidateClientAuthenticationContext context, string clientSecret)
        {
            Log.TraceBegin();
            var isValid = false;

            if (FeatureToggles.IsEnabled("ApiClients"))
            {
                if (context.ClientId == null)
                {
                    context.SetError("invalid_clientId", Resources.Authorization_ClientIdNotSet);
                    Log.Error("No Client ID supplied");
                }
                else if (context.ClientId == AuthConfig.ValraNixClient.ClientId)
                {
                    Log.Debug("Validated Client ID against known clients");
                    isValid = true;
                }
                else
                {
                    isValid = await ValidateApiClient(context, clientSecret);
                }
            }
            else if (context.ClientId == null)
            {
                context.SetError("invalid_clientId", Resources.Authorization_ClientIdNotSet);
                Log.Error("No Client ID supplied");
            }
            else if (context.ClientId == AuthConfig.ValraNixClient.ClientId)
            {
                Log.Debug("Validated Client ID against known clients");
                isValid = true;
            }
            else
            {
                Log.Error("Unknown Client ID Supplied");
                context.SetError("invalid_clientId", string.Format(CultureInfo.CurrentUICulture, Resources.Authorization_InvalidClientId, context.ClientId));
            }
            Log.TraceEnd();

            return isValid;
        }

        /// <summary>
        /// Loads the API client and compares secrets. If the stored secret is empty, the request
        /// must also send a null or empty secret. Otherwise the secrets must match exactly, with
        /// case significant. Example: stored "s1" with sent "S1" is rejected. An unknown client ID
        /// gives invalid_clientId.
        /// </summary>
        private async Task<bool> ValidateApiClient(OAuthValidateClientAuthenticationContext context, string clientSecret)
        {
            var host = context.Request.Host;
            var requestHost = host.ToString();
            Log.Info(string.Format(CultureInfo.InvariantCulture, "Request Host Name: {0}", requestHost));
            var result = false;

            try
            {
                var client = await readOnlyApiClientProvider.GetByClientIdAsync(context.ClientId);

                result = string.IsNullOrEmpty(client.ClientSecret)
                    ? string.IsNullOrEmpty(clientSecret)
                    : string.Equals(client.ClientSecret, clientSecret, StringComparison.Ordinal);

                if (!result)
                {
                    Log.Error(string.Format("The client secret for client ID {0} is invalid", context.ClientId));
                    context.SetError("invalid_clientSecret", string.Format(CultureInfo.CurrentUICulture, Resources.Authorization_InvalidClientSecret, clientSecret));
                }
            }
            catch (NotFoundException)
            {
                Log.Error(string.Format("Client ID {0} was not found.", context.ClientId));
                context.SetError("invalid_clientId", string.Format(CultureInfo.CurrentUICulture, Resources.Authorization_InvalidClientId, context.ClientId));
            }

            return result;
        }

        /// <summary>
        /// Used during refresh token grants. The ValraNix client passes, and any other client only
        /// needs to exist in the API client store; no secret is checked here. Null or empty IDs,
        /// and IDs not found, set invalid_clientId and return false.
        /// </summary>
        private async Task<bool> ValidateClientId(OAuthGrantRefreshTokenContext context)
        {
            Log.TraceBegin();
            var isValid = false;
            var contextClientId = context.ClientId;

            if (string.IsNullOrEmpty(contextClientId))
            {
                context.SetError("invalid_clientId", Resources.Authorization_ClientIdNotSet);
                Log.Error("No Client ID supplied");
            }
            else if (contextClientId == AuthConfig.ValraNixClient.ClientId)
            {
                Log.Debug("Validated Client ID against known clients");
                isValid = true;
            }
            else
            {
                try
                {
                    await readOnlyApiClientProvider.GetByClientIdAsync(contextClientId);
                    isValid = true;
                }
                catch (NotFoundException)
                {
                    Log.Error(string.Format("Client ID {0} was not found.", contextClientId));
                    context.SetError("invalid_clientId", string.Format(CultureInfo.CurrentUICulture, Resources.Authorization_InvalidClientId, contextClientId));
                }
            }

            Log.TraceEnd();
            return isValid;
        }

        /// <summary>
        /// Every client except the ValraNix client must have a non-empty RedirectUri registered. A
        /// lookup failure propagates to ValidateClientRedirectUri, which maps NotFoundException and
        /// ArgumentNullException to invalid_clientId.
        /// </summary>
        private async Task<bool> IsValidClientRedirectUri(OAuthValidateClientRedirectUriContext context)
        {
            var isValid = true;

            if (context.ClientId != AuthConfig.ValraNixClient.ClientId)
            {
                var redirectUri = (await readOnlyApiClientProvider.GetByClientIdAsync(context.ClientId)).RedirectUri;

                if (redirectUri.IsNullOrEmpty())
                {
                    isValid = false;
                }
            }

            return isValid;
        }
    }
}
