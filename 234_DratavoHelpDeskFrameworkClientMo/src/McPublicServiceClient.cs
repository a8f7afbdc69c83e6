/*
 * Wraps a device-management server's REST API. The constructor registers named endpoint paths with
 * connection defaults, and each public method asks the inherited Connection to GET or POST one of
 * those names, checks the status, then reads the body as a typed model or as raw JSON text.
 * Authentication methods put Basic client credentials on the shared Connection through ApplyToken
 * before posting to the Token endpoint or building the authorize URL. Per-device detail methods
 * double-escape the device id into the "{0}" slot of their path and return the body re-serialized
 * as a JSON string. UploadPackage calls GetServers first and picks the package body encoding from
 * the reported server version.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

using log4net;

using Newtonsoft.Json;

using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.MobiControl.Models;
using Dratavo.HelpDesk.Framework.Client.Models;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Security.Models;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl
{
    /// <summary>
    /// Implements IMcPublicService on top of BasicConnection, and every request goes through the
    /// inherited Connection. The class keeps no instance fields of its own, so all state lives in
    /// that Connection and the static logger.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class McPublicServiceClient : BasicConnection, IMcPublicService
    {
        #region Constants and fields

        /// <summary>
        /// One logger for all instances. Each method brackets its work with TraceBegin and
        /// TraceEnd, but when a request or status check throws, the matching TraceEnd is never
        /// written.
        /// </summary>
        private static readonly ILog Log =
            LogManager.GetLogger(typeof(McPublicServiceClient));

        #endregion

        /// <summary>
        /// Reports this client as a remote service, not an in-process one.
        /// </summary>
        public override bool IsLocalService => false;

        #region Constructor

        /// <summary>
        /// The config argument and the defaults built below are both handed to
        /// InitConnectionWithDefaults, which must run before Connection is used on the last line of
        /// this constructor.
        /// </summary>
        public McPublicServiceClient(IRestApiConfig config)
        {
            // Each Name is the key that the methods below pass to HttpGetAsync, HttpPostAsync or
            // BuildRequestUri, so renaming an entry means changing every matching string literal.
            // Paths containing "{0}" take the extra argument passed after the parameter
            // dictionary, for example "Device" with id "abc" gives "api/devices/abc".
            var endpoints = new List<IEndPointConfig>
                            {
                                new EndPointConfigElement { Name = "Empty", Path = string.Empty },
                                new EndPointConfigElement { Name = "Authorize", Path = "oauth/authorize" },
                                new EndPointConfigElement { Name = "Token", Path = "api/token" },
                                new EndPointConfigElement { Name = "OAuthUserInfo", Path = "oauth/userinfo" },
                                new EndPointConfigElement { Name = "PublicGetDevices", Path = "api/devices" },
                                new EndPointConfigElement { Name = "PublicSearchDevices", Path = "api/devices/search" },
                                new EndPointConfigElement { Name = "Servers", Path = "api/servers" },
                                new EndPointConfigElement { Name = "Device", Path = "api/devices/{0}" },
                                new EndPointConfigElement { Name = "DeviceActions", Path = "api/devices/{0}/actions" },
                                new EndPointConfigElement { Name = "ActionScripts", Path = "api/devices/actionScripts" },
                                new EndPointConfigElement { Name = "ApplicationUser", Path = "api/security/users" },
                                new EndPointConfigElement { Name = "ApplicationUserGroups", Path = "api/security/users/{0}/groups" },
                                new EndPointConfigElement { Name = "Permissions", Path = "api/security/rights" },
                                new EndPointConfigElement { Name = "DeviceCompatibility", Path = "api/devices/compatibility" },
                                new EndPointConfigElement { Name = "SearchLdap", Path = "api/directories/{0}/entries" },
                                new EndPointConfigElement { Name = "DeviceProfiles", Path = "api/devices/{0}/profiles" },
                                new EndPointConfigElement { Name = "DeviceNotes", Path = "api/devices/{0}/notes" },
                                new EndPointConfigElement { Name = "DeviceRules", Path = "api/devices/{0}/rules" },
                                new EndPointConfigElement { Name = "DeviceCertificates", Path = "api/devices/{0}/certificates" },
                                new EndPointConfigElement { Name = "DeviceApplications", Path = "api/devices/{0}/installedApplications" },
                                new EndPointConfigElement { Name = "ContentFiles", Path = "api/devices/{0}/contentFiles" },
                                new EndPointConfigElement { Name = "DeviceProvProfiles", Path = "api/devices/{0}/provisioningProfiles" },
                                new EndPointConfigElement { Name = "DeviceConfigs", Path = "api/devices/{0}/advancedConfigurations" },
                                new EndPointConfigElement { Name = "Quarantine", Path = "api/devices/{0}/quarantine" },
                                new EndPointConfigElement { Name = "Packages", Path = "api/devices/{0}/PackageInstallationInfo" },
                                new EndPointConfigElement { Name = "HealthAttestation", Path = "api/devices/{0}/healthAttestation" },
                                new EndPointConfigElement { Name = "AppleSoftwareUpdates", Path = "api/devices/{0}/appleSoftwareUpdates" },
                                new EndPointConfigElement { Name = "LinuxAvailableOSUpdates", Path = "api/devices/{0}/linuxAvailableOSUpdates" },
                                new EndPointConfigElement { Name = "CustomAttributes", Path = "api/devices/{0}/customAttributes" },
                                new EndPointConfigElement { Name = "DeviceGroups", Path = "api/devicegroups" },
                                new EndPointConfigElement { Name = "UploadPackage", Path = "api/packages" }
                            };
            // Fallback settings: base URI, port 443, no client certificate, and the endpoint table
            // above.
            var settings = new RestApiConfigModel() { Name = "MobiControl", BaseUri = "https://localhost/MobiControl", CertificatePath = string.Empty, CertificateSerialNumber = string.Empty, ApiEndPoints = endpoints, IsUntrustedCertificate = false, PortNumber = 443 };
            InitConnectionWithDefaults(config, settings);
            // Every request from this client carries an x-requested-with header with the class
            // name as its value.
            Connection.DefaultHeadersDictionary.Add("x-requested-with", new[] { "McPublicServiceClient" });
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The parameters are not used. The check is delegated to the token request helper, which
        /// is built on the same Connection.
        /// </summary>
        public override async Task<HealthCheckResult> HealthCheck(params string[] parameters)
        {
            Log.TraceBegin();
            var mcPublicServiceClientTokenRequestHelper = new McPublicServiceClientTokenRequestHelper(Connection);
            var result = await mcPublicServiceClientTokenRequestHelper.HealthCheck();
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// An empty search text means SearchUsers adds only the memberOf filter, so this returns
        /// the members of the group.
        /// </summary>
        public async Task<IEnumerable<McApplicationUserModel>> GetUsersByGroupName(string groupName)
        {
            return await SearchUsers(string.Empty, groupName);
        }

        /// <summary>
        /// Always asks for hidden users as well and takes at most 1000 rows in one request. No skip
        /// is sent, so any users past the first 1000 are not returned.
        /// </summary>
        public async Task<IEnumerable<McApplicationUserModel>> SearchUsers(string searchText, string memberOf)
        {
            Log.TraceBegin();

            var param = new Dictionary<string, dynamic>();
            AddParam(param, "includeHiddenUsers", true);
            AddParam(param, "take", 1000);

            if (!string.IsNullOrWhiteSpace(memberOf))
            {
                // Only memberOf is escaped here before it goes into the query, so a group named
                // "IT Staff" is sent as "IT%20Staff". searchString below is added as given.
                AddParam(param, "memberOf", Uri.EscapeDataString(memberOf));
            }

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                AddParam(param, "searchString", searchText);
            }

            // The "ApplicationUser" endpoint has no "{0}" slot, so only the query parameters shape
            // the request.
            var response = await Connection.HttpGetAsync("ApplicationUser", param);
            // The status is checked before the body is read, so an error body is never
            // deserialized as a user list.
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<IEnumerable<McApplicationUserModel>>();
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Returns the groups of one user with inherited group membership included, because
        /// showGroupInheritance is set to true.
        /// </summary>
        public async Task<IEnumerable<MobiControlUserGroup>> GetGroupsByUserName(string userName)
        {
            Log.TraceBegin();

            // The user name goes into the path slot, so it is escaped twice (see
            // EncodeEndpointParameter). A name containing "\" or "/" then stays a single path
            // segment.
            var encodedUser = EncodeEndpointParameter(userName);

            var param = new Dictionary<string, dynamic>();
            AddParam(param, "showGroupInheritance", true);

            var response = await Connection.HttpGetAsync("ApplicationUserGroups", param, encodedUser);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<IEnumerable<MobiControlUserGroup>>();

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Lists the action scripts that can be sent to devices. No parameters are sent.
        /// </summary>
        public async Task<IEnumerable<McSendScript>> GetDeviceActionScripts()
        {
            Log.TraceBegin();
            var response = await Connection.HttpGetAsync("ActionScripts");
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<IEnumerable<McSendScript>>();
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Posts actionInfo as a JSON body to the compatibility endpoint and reads back a single
        /// report object.
        /// </summary>
        public async Task<McDeviceActionCompatibilityReport> GetCompatibility(McCompatibilityActionInfo actionInfo)
        {
            Log.TraceBegin();
            var response = Connection.HttpPostJsonAsync("DeviceCompatibility", actionInfo).Result;
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<McDeviceActionCompatibilityReport>();
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Reads the list of user rights from the permissions endpoint.
        /// </summary>
        public async Task<IEnumerable<McUserRightDetails>> GetPermissions()
        {
            Log.TraceBegin();
            var response = await Connection.HttpGetAsync("Permissions");
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<IEnumerable<McUserRightDetails>>();
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Convenience overload: an empty memberOfSid makes the full overload skip the memberOf
        /// filter.
        /// </summary>
        public Task<IEnumerable<McLdapUserModel>> SearchLdap(string ldapConnectionName, string searchText, LdapSearchType searchType)
        {
            return SearchLdap(ldapConnectionName, searchText, searchType, string.Empty);
        }

        /// <summary>
        /// Searches entries of the directory named by ldapConnectionName, optionally restricted to
        /// members of one SID.
        /// </summary>
        public async Task<IEnumerable<McLdapUserModel>> SearchLdap(string ldapConnectionName, string searchText, LdapSearchType searchType, string memberOfSid)
        {
            Log.TraceBegin();
            var param = new Dictionary<string, dynamic>();
            // The directory connection name fills the "{0}" of "api/directories/{0}/entries" after
            // double escaping.
            var encodedLdap = EncodeEndpointParameter(ldapConnectionName);
            // searchString is added even when it is null or empty, unlike memberOf, which is added
            // only when it has non-blank text.
            AddParam(param, "searchString", searchText);
            if (!string.IsNullOrWhiteSpace(memberOfSid))
            {
                AddParam(param, "memberOf", memberOfSid);
            }

            // Each LdapSearchType member maps to a type value spelled the same way. An enum value
            // outside these three adds no type parameter at all.
            switch (searchType)
            {
                case LdapSearchType.Both: AddParam(param, "type", "Both"); break;
                case LdapSearchType.User: AddParam(param, "type", "User"); break;
                case LdapSearchType.Group: AddParam(param, "type", "Group"); break;
            }

            var response = await Connection.HttpGetAsync("SearchLdap", param, encodedLdap);

            EnsureSuccessStatusCode(response);

            var result = await response.Content.ReadAsAsync<IEnumerable<McLdapUserModel>>();
            Log.TraceEnd();

            return result;
        }

        /// <summary>
        /// Password-based token request. A null authCredentials throws before any network call. The
        /// request itself is made by the helper, and this method only adds connection logging when
        /// a non-empty token comes back.
        /// </summary>
        public async Task<JsonWebTokenResponse> RequestToken(JwtAudience authCredentials, string userName, string password)
        {
            Log.TraceBegin();

            if (authCredentials == null)
            {
                throw new ArgumentNullException(nameof(authCredentials));
            }

            var mcPublicServiceClientTokenRequestHelper = new McPublicServiceClientTokenRequestHelper(Connection);
            var result = await mcPublicServiceClientTokenRequestHelper.RequestToken(authCredentials, userName, password);

            if (result != null && !string.IsNullOrEmpty(result.Token))
            {
                var portalIpAddress = Connection.ApiClient.HttpClient.BaseAddress.Authority;
                var ipAddress = ResolveHostname.ResolveHostnameToIPAddress(portalIpAddress);
                var portalPortNumber = Connection.ApiClient.HttpClient.BaseAddress.Port;
                Log.InfoFormat("Connected to Management Service Address: {0} with IP address: {1} on port: {2}", portalIpAddress, ipAddress, portalPortNumber);
            }

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Authorization-code grant: exchanges the code returned by the authorize redirect for a
        /// token.
        /// </summary>
        public async Task<JsonWebTokenResponse> RequestToken(JwtAudience authCredentials, string authCode)
        {
            Log.TraceBegin();

            if (authCredentials == null)
            {
                throw new ArgumentNullException(nameof(authCredentials));
            }

            // Only the client id is logged, and "[null]" stands in when it is missing. The secret
            // never reaches the log.
            Log.DebugFormat("Request token by using client id: {0}", authCredentials.ClientId ?? "[null]");
            // Builds the "ClientId:Base64Secret" pair and Base64-encodes it. The invariant culture
            // keeps the format independent of the machine locale, so id "abc" and secret "xyz"
            // always give the encoding of "abc:xyz".
            var credentialsString = Dratavo.HelpDesk.Framework.Security.Base64Encoder.Encode(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}:{1}", authCredentials.ClientId, authCredentials.Base64Secret));
            // The client credentials are applied as a Basic authorization on the shared
            // Connection, so the Token post below is authenticated as the client.
            Connection.ApplyToken(credentialsString, "Basic");

            var postData = new Dictionary<string, string>
                           {
                               { "grant_type", "authorization_code" },
                               { "code", authCode }
                           };

            HttpResponseMessage response;

            // The form body is disposed once the post has completed. The response content is a
            // separate object, so reading it after the using block is still valid.
            using (var content = new FormUrlEncodedContent(postData))
            {
                response = await Connection.HttpPostAsync("Token", content);
            }

            // A failed exchange stops here, before the body is read as a token.
            EnsureSuccessStatusCode(response);

            var result = await response.Content.ReadAsAsync<JsonWebTokenResponse>();

            // Logs the server address, the resolved IP and the port only when a non-empty token
            // came back, the same as the password overload.
            if (result != null && !string.IsNullOrEmpty(result.Token))
            {
                var portalIpAddress = Connection.ApiClient.HttpClient.BaseAddress.Authority;
                var ipAddress = ResolveHostname.ResolveHostnameToIPAddress(portalIpAddress);
                var portalPortNumber = Connection.ApiClient.HttpClient.BaseAddress.Port;
                Log.InfoFormat("Connected to Management Service Address: {0} with IP address: {1} on port: {2}", portalIpAddress, ipAddress, portalPortNumber);
            }

            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Refresh-token grant against the same Token endpoint, with the same Basic client
        /// credentials. Unlike the other two token methods, this one does no address logging.
        /// </summary>
        public async Task<JsonWebTokenResponse> RequestToRefreshToken(JwtAudience authCredentials, string refreshToken)
        {
            Log.TraceBegin();

            if (authCredentials == null)
            {
                throw new ArgumentNullException(nameof(authCredentials));
            }

            var credentialsString = Dratavo.HelpDesk.Framework.Security.Base64Encoder.Encode(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}:{1}", authCredentials.ClientId, authCredentials.Base64Secret));
            Connection.ApplyToken(credentialsString, "Basic");

            var postData = new Dictionary<string, string>
                           {
                               { "grant_type", "refresh_token" },
                               { "refresh_token", refreshToken }
                           };

            HttpResponseMessage response;

            using (var content = new FormUrlEncodedContent(postData))
            {
                response = await Connection.HttpPostAsync("Token", content);
            }

            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<JsonWebTokenResponse>();
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Only builds the authorize URL and sends no request, although it still applies the Basic
        /// client credentials to the Connection. The caller gets back its own state value when the
        /// server redirects after sign-in.
        /// </summary>
        public string GetAuthorizeUrl(JwtAudience authCredentials, string state)
        {
            Log.TraceBegin();

            if (authCredentials == null)
            {
                throw new ArgumentNullException(nameof(authCredentials));
            }

            var credentialsString = Dratavo.HelpDesk.Framework.Security.Base64Encoder.Encode(string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}:{1}", authCredentials.ClientId, authCredentials.Base64Secret));
            Connection.ApplyToken(credentialsString, "Basic");

            var param = new Dictionary<string, dynamic>();
            // client_id, response_type=code and state are the query parameters of a standard OAuth
            // authorization-code request.
            AddParam(param, "client_id", authCredentials.ClientId);
            AddParam(param, "response_type", "code");
            AddParam(param, "state", state);

            // Joins the Connection's base address, the "oauth/authorize" path and the query
            // parameters into an absolute URI.
            var authUri = Connection.BuildRequestUri("Authorize", param);
            Log.TraceEnd();
            return authUri.ToString();
        }

        /// <summary>
        /// A null actionContent returns a local 400 response without any request or trace output.
        /// Otherwise actionContent must already be JSON text, because it is posted as it is.
        /// </summary>
        public async Task<HttpResponseMessage> ExecuteDeviceAction(string deviceId, string actionContent)
        {
            if (actionContent == null)
            {
                return new HttpResponseMessage(HttpStatusCode.BadRequest);
            }

            Log.TraceBegin();
            // The body is sent as UTF-8 with an application/json content type.
            var stringContent = new StringContent(actionContent, Encoding.UTF8, "application/json");

            // The null argument is the empty query dictionary. The deviceId fills the "{0}" of
            // "api/devices/{0}/actions" without going through EncodeEndpointParameter.
            var response = await Connection.HttpPostAsync("DeviceActions", stringContent, null, deviceId);

            EnsureSuccessStatusCode(response);

            var result = await response.Content.ReadAsAsync<HttpResponseMessage>();
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Typed read of one device. The id is double-escaped into the "Device" path.
        /// </summary>
        public async Task<McDeviceModel> GetDevice(string deviceId)
        {
            Log.TraceBegin();
            var encodedDeviceId = EncodeEndpointParameter(deviceId);
            var response = await Connection.HttpGetAsync("Device", null, encodedDeviceId);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<McDeviceModel>();
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// A null devicePlatforms throws from Any(). An empty sequence sends no filter.
        /// </summary>
        public async Task<IEnumerable<McDeviceModel>> GetDevices(IEnumerable<McDevicePlatform> devicePlatforms, string order, int skip, int take)
        {
            Log.TraceBegin();
            var param = new Dictionary<string, dynamic>();

            if (devicePlatforms.Any())
            {
                // Each platform becomes "Platform:" plus the enum name, joined by commas. Two
                // platforms A and B give filter "Platform:A,Platform:B".
                var devicePlatformsFilter = string.Join(",", devicePlatforms.Select(p => "Platform:" + p));
                param.Add("filter", devicePlatformsFilter);
            }

            if (!string.IsNullOrEmpty(order))
            {
                param.Add("order", order);
            }

            // skip and take are sent only when positive, so passing 0 leaves paging to the
            // server's defaults.
            if (skip > 0)
            {
                param.Add("skip", skip);
            }

            if (take > 0)
            {
                param.Add("take", take);
            }

            var response = await Connection.HttpGetAsync("PublicGetDevices", param);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<IEnumerable<McDeviceModel>>();
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// A null request throws before tracing starts. Note that the passed object is changed:
        /// Filter is overwritten whenever DeviceName is set.
        /// </summary>
        public async Task<IEnumerable<McDeviceModel>> SearchDevices(McPublicDevicesSearchRequest mcSearchDevicesRequest)
        {
            if (mcSearchDevicesRequest == null)
            {
                throw new ArgumentNullException(nameof(mcSearchDevicesRequest));
            }

            Log.TraceBegin();

            if (!string.IsNullOrEmpty(mcSearchDevicesRequest.DeviceName))
            {
                mcSearchDevicesRequest.Filter = Uri.EscapeDataString($"DeviceName CONTAINS '{mcSearchDevicesRequest.DeviceName.Replace("'", "\\u0027")}'");
            }

            var param = new Dictionary<string, dynamic>();

            if (!string.IsNullOrEmpty(mcSearchDevicesRequest.Filter))
            {
                param.Add("filter", mcSearchDevicesRequest.Filter);
            }

            // includeSubgroups is sent only together with groupPath, because it has no meaning
            // without a group.
            if (!string.IsNullOrEmpty(mcSearchDevicesRequest.GroupPath))
            {
                param.Add("groupPath", mcSearchDevicesRequest.GroupPath);
                param.Add("includeSubgroups", mcSearchDevicesRequest.IncludeSubgroups);
            }

            if (!string.IsNullOrEmpty(mcSearchDevicesRequest.Order))
            {
                param.Add("order", mcSearchDevicesRequest.Order);
            }

            // As in GetDevices, zero or negative paging values are left out of the query.
            if (mcSearchDevicesRequest.Take > 0)
            {
                param.Add("take", mcSearchDevicesRequest.Take);
            }

            if (mcSearchDevicesRequest.Skip > 0)
            {
                param.Add("skip", mcSearchDevicesRequest.Skip);
            }

            var response = await Connection.HttpGetAsync("PublicSearchDevices", param);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<IEnumerable<McDeviceModel>>();
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Reads the server information. UploadPackage depends on its ProductVersion field.
        /// </summary>
        public async Task<McServersModel> GetServers()
        {
            Log.TraceBegin();
            var response = await Connection.HttpGetAsync("Servers");
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<McServersModel>();
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Returns the user info for whatever authorization the Connection currently carries.
        /// </summary>
        public async Task<McOAuthUserInfo> GetOAuthUserInfo()
        {
            Log.TraceBegin();
            var response = await Connection.HttpGetAsync("OAuthUserInfo");
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<McOAuthUserInfo>();
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// A value the IsNullOrEmpty extension reports as empty becomes string.Empty. Anything else
        /// is escaped twice, so "a/b" becomes "a%2Fb" and then "a%252Fb". Every path argument built
        /// with this helper relies on that double escaping.
        /// </summary>
        public static string EncodeEndpointParameter(string endpointParameter)
        {
            return endpointParameter.IsNullOrEmpty() ? string.Empty :
                Uri.EscapeDataString(Uri.EscapeDataString(endpointParameter));
        }

        /// <summary>
        /// Calls the same endpoint as GetDevice but reads the body as dynamic and re-serializes it,
        /// so fields that McDeviceModel does not declare are kept in the returned JSON string.
        /// </summary>
        public async Task<string> GetDeviceFullDetails(string deviceId)
        {
            Log.TraceBegin();

            var encodedDeviceId = EncodeEndpointParameter(deviceId);
            var response = await Connection.HttpGetAsync("Device", null, encodedDeviceId);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<dynamic>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// This method and the per-device getters after it share one pattern: double-escape the id,
        /// GET the named "{0}" endpoint, check the status, and return the body as a JSON string.
        /// </summary>
        public async Task<string> GetDeviceProfiles(string deviceId)
        {
            Log.TraceBegin();
            var encodedDeviceId = EncodeEndpointParameter(deviceId);
            var response = await Connection.HttpGetAsync("DeviceProfiles", null, encodedDeviceId);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<dynamic>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Returns the device's rules as JSON text.
        /// </summary>
        public async Task<string> GetDeviceRules(string deviceId)
        {
            Log.TraceBegin();
            var encodedDeviceId = EncodeEndpointParameter(deviceId);
            var response = await Connection.HttpGetAsync("DeviceRules", null, encodedDeviceId);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<dynamic>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Returns the device's advanced configurations as JSON text.
        /// </summary>
        public async Task<string> GetDeviceConfigs(string deviceId)
        {
            Log.TraceBegin();
            var encodedDeviceId = EncodeEndpointParameter(deviceId);
            var response = await Connection.HttpGetAsync("DeviceConfigs", null, encodedDeviceId);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<dynamic>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Returns the device's installed applications as JSON text.
        /// </summary>
        public async Task<string> GetDeviceApplications(string deviceId)
        {
            Log.TraceBegin();
            var encodedDeviceId = EncodeEndpointParameter(deviceId);
            var response = await Connection.HttpGetAsync("DeviceApplications", null, encodedDeviceId);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<dynamic>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Returns the device's provisioning profiles as JSON text.
        /// </summary>
        public async Task<string> GetDeviceProvProfiles(string deviceId)
        {
            Log.TraceBegin();
            var encodedDeviceId = EncodeEndpointParameter(deviceId);
            var response = await Connection.HttpGetAsync("DeviceProvProfiles", null, encodedDeviceId);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<dynamic>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Returns the device's certificates as JSON text.
        /// </summary>
        public async Task<string> GetDeviceCertificates(string deviceId)
        {
            Log.TraceBegin();
            var encodedDeviceId = EncodeEndpointParameter(deviceId);
            var response = await Connection.HttpGetAsync("DeviceCertificates", null, encodedDeviceId);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<dynamic>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Returns the content files of the device as JSON text.
        /// </summary>
        public async Task<string> GetContentFiles(string deviceId)
        {
            Log.TraceBegin();
            var encodedDeviceId = EncodeEndpointParameter(deviceId);
            var response = await Connection.HttpGetAsync("ContentFiles", null, encodedDeviceId);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<dynamic>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Returns the device notes as JSON text.
        /// </summary>
        public async Task<string> GetDeviceNotes(string deviceId)
        {
            Log.TraceBegin();
            var encodedDeviceId = EncodeEndpointParameter(deviceId);
            var response = await Connection.HttpGetAsync("DeviceNotes", null, encodedDeviceId);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<dynamic>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Returns the device's quarantine entries as JSON text.
        /// </summary>
        public async Task<string> GetQuarantineFiles(string deviceId)
        {
            Log.TraceBegin();
            var encodedDeviceId = EncodeEndpointParameter(deviceId);
            var response = await Connection.HttpGetAsync("Quarantine", null, encodedDeviceId);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<dynamic>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Returns the package installation info of the device as JSON text.
        /// </summary>
        public async Task<string> GetPackages(string deviceId)
        {
            Log.TraceBegin();
            var encodedDeviceId = EncodeEndpointParameter(deviceId);
            var response = await Connection.HttpGetAsync("Packages", null, encodedDeviceId);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<dynamic>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Returns the device's custom attributes as JSON text.
        /// </summary>
        public async Task<string> GetCustomAttributes(string deviceId)
        {
            Log.TraceBegin();
            var encodedDeviceId = EncodeEndpointParameter(deviceId);
            var response = await Connection.HttpGetAsync("CustomAttributes", null, encodedDeviceId);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<dynamic>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Returns the device's health attestation data as JSON text.
        /// </summary>
        public async Task<string> GetHealthAttestation(string deviceId)
        {
            Log.TraceBegin();
            var encodedDeviceId = EncodeEndpointParameter(deviceId);
            var response = await Connection.HttpGetAsync("HealthAttestation", null, encodedDeviceId);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<dynamic>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Returns the Apple software updates reported for the device as JSON text.
        /// </summary>
        public async Task<string> GetAppleSoftwareUpdates(string deviceId)
        {
            Log.TraceBegin();
            var encodedDeviceId = EncodeEndpointParameter(deviceId);
            var response = await Connection.HttpGetAsync("AppleSoftwareUpdates", null, encodedDeviceId);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<dynamic>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Reads the "LinuxAvailableOSUpdates" endpoint, so the name of this method and its
        /// endpoint key differ.
        /// </summary>
        public async Task<string> GetLinuxSoftwareUpdates(string deviceId)
        {
            Log.TraceBegin();
            var encodedDeviceId = EncodeEndpointParameter(deviceId);
            var response = await Connection.HttpGetAsync("LinuxAvailableOSUpdates", null, encodedDeviceId);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<dynamic>();
            Log.TraceEnd();
            return JsonConvert.SerializeObject(result);
        }

        /// <summary>
        /// Without a parentPath, the request carries no query parameters.
        /// </summary>
        public async Task<IEnumerable<McDeviceGroupModel>> GetDeviceGroups(string parentPath)
        {
            Log.TraceBegin();
            var param = new Dictionary<string, dynamic>();
            if (!parentPath.IsNullOrEmpty())
            {
                param.Add("parentPath", parentPath);
            }

            var response = await Connection.HttpGetAsync("DeviceGroups", param);
            EnsureSuccessStatusCode(response);
            var result = await response.Content.ReadAsAsync<IEnumerable<McDeviceGroupModel>>();
            Log.TraceEnd();
            return result;
        }

        /// <summary>
        /// Builds a two-part multipart body: a JSON metadata part carrying the device family,
        /// followed by the package file. The encoding of the file part depends on the server
        /// version.
        /// </summary>
        public async Task<McInstalledPkgInfo> UploadPackage(string deviceFamily, string fileName, byte[] pcgData)
        {
            Log.TraceBegin();

            if (pcgData == null)
            {
                throw new ArgumentNullException(nameof(pcgData));
            }

            // This makes an extra request before the upload. ProductVersion must parse with
            // System.Version, or the constructor throws and nothing is uploaded.
            var serverInfo = await GetServers();
            var mcVersion = new Version(serverInfo.ProductVersion);

            HttpResponseMessage response;

            using (var content = new MultipartContent())
            {
                // The metadata part is the literal JSON {"deviceFamily":"..."} with deviceFamily
                // inserted between the quotes.
                var jsonMetadataContent = new ByteArrayContent(Encoding.UTF8.GetBytes("{\"deviceFamily\":\"" + deviceFamily + "\"}"));
                jsonMetadataContent.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.dratavo.mobicontrol.package.metadata+json");
                content.Add(jsonMetadataContent);

                HttpContent packageContent;

                // Servers below 14.3 get the package as Base64 text, and 14.3 or later get raw
                // bytes. For example, "14.2.5" gives Base64, while "14.3" and "14.3.0" both give
                // binary.
                if (mcVersion < new Version("14.3"))
                {
                    // Converting to Base64 turns every 3 bytes into 4 characters, so the payload
                    // grows by about a third.
                    packageContent = new StringContent(Convert.ToBase64String(pcgData));
                    packageContent.Headers.Add("Content-Transfer-Encoding", "base64");
                }
                else
                {
                    packageContent = new ByteArrayContent(pcgData);
                    packageContent.Headers.Add("Content-Transfer-Encoding", "binary");
                }

                // Both branches share the same content type and attachment disposition, and Size
                // holds the length of the original bytes.
                packageContent.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.dratavo.mobicontrol.package");
                packageContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = fileName,
                    Size = pcgData?.Length
                };

                content.Add(packageContent);

                // The post runs inside the using block so that the multipart body stays alive
                // until the response is received, and is disposed only afterwards.
                response = await Connection.HttpPostAsync("UploadPackage", content);
            }

            EnsureSuccessStatusCode(response);
            // The response body is read as the installed package info after the status check.
            var result = await response.Content.ReadAsAsync<McInstalledPkgInfo>();
            Log.TraceEnd();

            return result;
        }
        #endregion
    }
}
