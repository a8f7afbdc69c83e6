using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dratavo.HelpDesk.Framework.Client.Connection;
using Dratavo.HelpDesk.Framework.Client.MobiControl.Models;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Security.Models;

namespace Dratavo.HelpDesk.Framework.Client.MobiControl
{
    /// <summary>
    /// Public server API: users, directory search, devices, tokens and packages.
    /// </summary>
    public interface IMcPublicService: IBasicConnection
    {
        #region - User Methods -
        /// <summary>
        /// Gets the MC users.
        /// </summary>
        /// <param name="groupName">The group name.</param>
        /// <returns>List of MC users.</returns>
        Task<IEnumerable<McApplicationUserModel>> GetUsersByGroupName(string groupName);

        /// <summary>
        /// Searches the user.
        /// </summary>
        /// <param name="searchText">The search text.</param>
        /// <param name="memberOf">The group the users are member of.</param>
        /// <returns>List of MC users.</returns>
        Task<IEnumerable<McApplicationUserModel>> SearchUsers(string searchText, string memberOf);

        /// <summary> 
        /// Gets the groups.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns>List of MC groups.</returns>
        Task<IEnumerable<MobiControlUserGroup>> GetGroupsByUserName(string userName);

        /// <summary>
        /// Get compatibility report for provided actionInfo
        /// </summary>
        /// <param name="actionInfo">Action info that describes provided info about action</param>
        /// <returns>Asynchronous operation with result of McDeviceActionCompatibilityReport</returns>
        Task<McDeviceActionCompatibilityReport> GetCompatibility(McCompatibilityActionInfo actionInfo);

        /// <summary>
        /// Gets the user permissions.
        /// </summary>
        /// <returns>List of user permissions.</returns>
        Task<IEnumerable<McUserRightDetails>> GetPermissions();

        /// <summary>
        /// Gets the device action scripts.
        /// </summary>
        /// <returns>List of device actions.</returns>
        Task<IEnumerable<McSendScript>> GetDeviceActionScripts();

        /// <summary>
        /// Searches the named directory connection; the search type limits results to users, groups
        /// or both.
        /// </summary>
        Task<IEnumerable<McLdapUserModel>> SearchLdap(string ldapConnectionName, string searchText, LdapSearchType searchType);

        /// <summary>
        /// Same search, restricted to members of the group with the given SID.
        /// </summary>
        Task<IEnumerable<McLdapUserModel>> SearchLdap(string ldapConnectionName, string searchText, LdapSearchType searchType, string memberOfSid);
        #endregion

        #region - Device Methods -
        /// <summary>
        /// Executes an action on the device.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <param name="actionContent">Content of the action.</param>
        /// <returns>The response message.</returns>
        Task<HttpResponseMessage> ExecuteDeviceAction(string deviceId, string actionContent);

        /// <summary>
        /// Gets the device details.
        /// </summary>
        /// <param name="deviceId">The device identifier.</param>
        /// <returns>Mobicontral device.</returns>
        Task<McDeviceModel> GetDevice(string deviceId);

        /// <summary>
        /// Gets list of devices by device platforms.
        /// </summary>
        /// <param name="devicePlatforms">The device platforms.</param>
        /// <param name="order">The order.</param>
        /// <param name="skip">The skip.</param>
        /// <param name="take">The take.</param>
        /// <returns>List of MC devices.</returns>
        Task<IEnumerable<McDeviceModel>> GetDevices(IEnumerable<McDevicePlatform> devicePlatforms, string order, int skip, int take);

        /// <summary>
        /// Gets the servers.
        /// </summary>
        /// <returns>Server model.</returns>
        Task<McServersModel> GetServers();
        #endregion

        #region - OAuth -
        /// <summary>
        /// Requests the token.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        Task<JsonWebTokenResponse> RequestToken(JwtAudience authCredentials, string userName, string password);

        /// <summary>
        /// Requests the token with the Authorization Code Grant flow.
        /// A client using grant_type=authorization_code requests an access token from the token endpoint by including the authorization code received in the previous step.
        /// When making the request, the client must also authenticate using the HTTP Basic authentication scheme.
        /// The client authenticates with the authorization server using the client ID and client secret given to the client when they registered with the authorization server.
        /// </summary>
        /// <param name="authCredentials"></param>
        /// <param name="authCode"></param>
        /// <returns></returns>
        Task<JsonWebTokenResponse> RequestToken(JwtAudience authCredentials, string authCode);

        /// <summary>
        /// Exchanges a refresh token for a new token response.
        /// </summary>
        Task<JsonWebTokenResponse> RequestToRefreshToken(JwtAudience authCredentials, string refreshToken);

        /// <summary>
        /// Builds the sign-in address to open before RequestToken is called with an authorization
        /// code; the state value goes with it.
        /// </summary>
        string GetAuthorizeUrl(JwtAudience authCredentials, string state);

        /// <summary>
        /// Returns the identity that belongs to the current token.
        /// </summary>
        Task<McOAuthUserInfo> GetOAuthUserInfo();
        #endregion

        #region - Search -
        /// <summary>
        /// Paging and ordering come from the request's Skip, Take and Order.
        /// </summary>
        Task<IEnumerable<McDeviceModel>> SearchDevices(McPublicDevicesSearchRequest mcSearchDevicesRequest);
        #endregion

        #region - Device Details -
        /// <summary>
        /// The device detail calls return the response body as raw text for the caller to parse.
        /// </summary>
        Task<string> GetDeviceFullDetails(string deviceId);

        Task<string> GetDeviceProfiles(string deviceId);

        Task<string> GetDeviceRules(string deviceId);

        Task<string> GetDeviceConfigs(string deviceId);

        Task<string> GetDeviceApplications(string deviceId);

        Task<string> GetDeviceProvProfiles(string deviceId);

        Task<string> GetDeviceCertificates(string deviceId);

        Task<string> GetContentFiles(string deviceId);

        Task<string> GetDeviceNotes(string deviceId);

        Task<string> GetQuarantineFiles(string deviceId);

        Task<string> GetPackages(string deviceId);

        Task<string> GetCustomAttributes(string deviceId);

        Task<string> GetHealthAttestation(string deviceId);

        Task<string> GetAppleSoftwareUpdates(string deviceId);

        /// <summary>
        /// Every call in this group takes the device id as its only argument.
        /// </summary>
        Task<string> GetLinuxSoftwareUpdates(string deviceId);
        #endregion

        #region - Groups and Packages -
        /// <summary>
        /// Gets the device groups below the specified parent path.
        /// </summary>
        /// <param name="parentPath">The parent group path.</param>
        /// <returns>List of device groups.</returns>
        Task<IEnumerable<McDeviceGroupModel>> GetDeviceGroups(string parentPath);

        /// <summary>
        /// Uploads a package for the specified device family.
        /// </summary>
        /// <param name="deviceFamily">The device family.</param>
        /// <param name="fileName">Name of the package file.</param>
        /// <param name="pcgData">The package data.</param>
        /// <returns>Information about the uploaded package.</returns>
        Task<McInstalledPkgInfo> UploadPackage(string deviceFamily, string fileName, byte[] pcgData);
        #endregion
    }
}
