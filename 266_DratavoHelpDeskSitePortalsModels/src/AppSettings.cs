using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Runtime.Serialization;
using Dratavo.HelpDesk.Framework.Core;
using Dratavo.HelpDesk.Framework.Security;
using Dratavo.HelpDesk.Framework.Security.Models;

namespace Dratavo.HelpDesk.Site.Portals.Models
{
    #region AppSettings
    /// <summary>
    /// Used for exposing certain app settings.
    /// </summary>
    [DataContract]
    public class AppSettings
    {
        #region Custom Types
        /// <summary>
        /// Used to expose feature flag data via app settings.
        /// </summary>
        [DataContract]
        public class FeatureToggle : IFeatureToggle
        {
            /// <inheritdoc/>
            [DataMember(Name = "id")]
            public string Id { get; set; }

            /// <inheritdoc/>
            [DataMember(Name = "isEnabled")]
            public bool IsEnabled { get; set; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="AppSettings"/> class.
        /// </summary>
        /// <param name="licenseInfo">The license information.</param>
        public AppSettings(LicenseInfo licenseInfo)
        {
            // With no licence data, the activation date stays null, while the expiration date and
            // status keep their type defaults.
            if (licenseInfo != null)
            {
                LicenseActivationDate = licenseInfo.ActivationDate;
                LicenseExpirationDate = licenseInfo.ExpirationDate;
                LicenceStatus = licenseInfo.LicenseStatus;
            }

            // Throws a cast exception if the "oAuthConfig" section is of another type, and a null
            // reference when the section is absent, so this configuration is required.
            OAuthConfigSection oAuthConfiguration = (OAuthConfigSection)ConfigurationManager.GetSection("oAuthConfig");
            ClientId = oAuthConfiguration.ValraNixClient.ClientId;
            SelfServicePortalApiBaseUrl = ConfigurationManager.AppSettings["SelfServicePortalApiBaseUrl"];
            // Appending a trailing slash lets clients join relative paths onto the base address;
            // an unset or empty setting is left as it is, so the client sees null or empty.
            if (!string.IsNullOrEmpty(SelfServicePortalApiBaseUrl) && !SelfServicePortalApiBaseUrl.EndsWith("/", System.StringComparison.Ordinal))
            {
                SelfServicePortalApiBaseUrl += "/";
            }

            int? copyrightYear = AssemblyExtensions.GetCopyrightYear(System.Reflection.Assembly.GetExecutingAssembly());
            if (copyrightYear.HasValue)
            {
                CopyrightYear = copyrightYear.Value;
            }
            else
            {
                throw new System.InvalidOperationException("Assembly has no copyright year.");
            }

            // The shared toggles are copied into this contract type so that only id and enabled
            // state are serialized; with no toggles an empty array is sent instead of null.
            if (Dratavo.HelpDesk.Framework.Core.FeatureToggles.Toggles != null)
            {
                FeatureToggles = Dratavo.HelpDesk.Framework.Core.FeatureToggles.Toggles.Select(toggle => new Models.AppSettings.FeatureToggle
                {
                    Id = toggle.Id,
                    IsEnabled = toggle.IsEnabled
                }).ToArray();
            }
            else
            {
                FeatureToggles = new Models.AppSettings.FeatureToggle[0];
            }

            // These two settings are passed through unchecked and are null when absent from
            // configuration.
            LinuxTunnelServiceTerminalUrl = ConfigurationManager.AppSettings["LinuxTunnelServiceTerminalUrl"];
            LinuxTunnelServiceWebConsoleUrl = ConfigurationManager.AppSettings["LinuxTunnelServiceWebConsoleUrl"];
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets linux tunnel service terminal URL.
        /// </summary>
        [DataMember(Name = "linuxTunnelServiceTerminalUrl")]
        public string LinuxTunnelServiceTerminalUrl { get; set; }

        /// <summary>
        /// Gets or sets linux tunnel service web console URL.
        /// </summary>
        [DataMember(Name = "linuxTunnelServiceWebConsoleUrl")]
        public string LinuxTunnelServiceWebConsoleUrl { get; set; }

        /// <summary>
        /// Gets or sets the date the product license was activated.
        /// </summary>
        [DataMember(Name = "licenceActivation")]
        public System.DateTime? LicenseActivationDate { get; set; }

        /// <summary>
        /// Gets or sets the date the product license expires.
        /// </summary>
        [DataMember(Name = "licenceExpiration")]
        public System.DateTime LicenseExpirationDate { get; set; }

        /// <summary>
        /// Gets or sets the product license status.
        /// </summary>
        [DataMember(Name = "licenceStatus")]
        public LicenseStatus LicenceStatus { get; set; }
        
        /// <summary>
        /// Gets or sets the feature flag related settings.
        /// </summary>
        [DataMember(Name = "featureToggles")]
        public IEnumerable<Models.AppSettings.FeatureToggle> FeatureToggles { get; set; }

        /// <summary>
        /// Gets or sets the value of the OAuth 2 client ID.
        /// </summary>
        [DataMember(Name = "clientId")]
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or sets the copyright year.
        /// </summary>
        [DataMember(Name = "copyrightYear")]
        public int CopyrightYear { get; set; }

        /// <summary>
        /// Gets or sets the self service portal API base URL.
        /// </summary>
        [DataMember(Name = "selfServicePortalApiBaseUrl")]
        public string SelfServicePortalApiBaseUrl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating the address of the device management service.
        /// </summary>
        [DataMember(Name = "deviceManagementAddress")]
        public string DeviceManagementAddress { get; set; }
        #endregion
    }
    #endregion
}
