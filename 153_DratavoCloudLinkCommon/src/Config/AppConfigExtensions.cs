using System;
using System.Collections.Generic;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using Dratavo.CloudLinkAgent.NetCore.AppConfig;

namespace Dratavo.CloudLink.Common.Config
{
    /// <summary>
    /// Provides a number of useful extensions for <see cref="IAppConfigReader"/> objects.
    /// </summary>
    public static class AppConfigExtensions
    {
        /// <summary>
        /// Retrieves a named application configuration section.
        /// </summary>
        /// <typeparam name="T">A configuration section type.</typeparam>
        /// <returns>A configuration type instance.</returns>
        public static T GetSection<T>(this IAppConfigReader appConfig, string sectionName)
            where T : ConfigurationSection
        {
            // FindSection may return null, and this wrapper turns that into a KeyNotFoundException
            // naming the section, so callers never get null.
            var section = appConfig.FindSection<T>(sectionName);
            if (section == null)
            {
                throw new KeyNotFoundException(sectionName);
            }

            return section;
        }

        /// <summary>
        /// Returns the application configuration API section.
        /// </summary>
        /// <returns>An API application configuration section.</returns>
        public static ApiSection GetApiSection(this IAppConfigReader appConfig)
        {
            return appConfig.GetSection<ApiSection>("Api");
        }

        /// <summary>
        /// Returns the application configuration client monitoring section.
        /// </summary>
        /// <returns>A client application configuration section.</returns>
        public static ClientConfigurationSection GetClientConfigurationSection(this IAppConfigReader appConfig)
        {
            return appConfig.GetSection<ClientConfigurationSection>("Clients");
        }

        /// <summary>
        /// Returns the application configuration broker section.
        /// </summary>
        /// <returns>A broker application configuration section.</returns>
        public static BrokerConfigurationSection GetBrokerConfigurationSection(this IAppConfigReader appConfig)
        {
            // The section name is lower-case, unlike the other sections, and it must match the
            // configuration file exactly.
            return appConfig.GetSection<BrokerConfigurationSection>("outbound");
        }

        /// <summary>
        /// Returns a collection of cloud link clients specified in the application configuration file.
        /// </summary>
        /// <returns>A collection of configuration entry objects.</returns>
        public static IEnumerable<ClientConfigurationEntry> GetCloudLinkClients(this IAppConfigReader appConfig)
        {
            // The section is read lazily, on the first enumeration, so a missing "Clients" section
            // only throws once iteration starts.
            var clientConfiguration = GetClientConfigurationSection(appConfig).Information;
            foreach (ClientConfigurationElement client in clientConfiguration)
            {
                yield return new ClientConfigurationEntry(client.Name, client.Id, client.Hash, client.Salt);
            }
        }

        /// <summary>
        /// Reads the certificate used for managing access to the cloud link APIs.
        /// </summary>
        /// <returns>A signing certificate, or null, if no certificate has been configured.</returns>
        public static X509Certificate2 FindSigningCertificate(this IAppConfigReader appConfig)
        {
            var certificate = appConfig.GetApiSection().Certificate;
            // An empty or whitespace value means no certificate is configured. A non-empty value
            // must be valid Base64, or the conversion throws a FormatException instead of
            // returning null. Exportable lets the private key be exported later.
            return !string.IsNullOrWhiteSpace(certificate.Value)
                ? new X509Certificate2(Convert.FromBase64String(certificate.Value), certificate.Password, X509KeyStorageFlags.Exportable) : null;
        }

        /// <summary>
        /// Reads the certificate used for managing access to the cloud link APIs.
        /// </summary>
        /// <returns>A signing certificate.</returns>
        public static X509Certificate2 GetSigningCertificate(this IAppConfigReader appConfig)
        {
           // The strict variant: an unset certificate becomes a user-facing error instead of null.
           return appConfig.FindSigningCertificate() ?? throw new UserVisibleException(CommonResources.CertificateNotSet);
        }

        /// <summary>
        /// Returns the local HTTPS port.
        /// </summary>
        /// <returns>The https port.</returns>
        public static int GetApiPort(this IAppConfigReader appConfig)
        {
            return appConfig.GetApiSection().HttpsPort.Value;
        }

        /// <summary>
        /// Returns a validity period for API tokens.
        /// </summary>
        /// <returns>An expiration period, in minutes.</returns>
        public static double GetApiTokenValidityPeriod(this IAppConfigReader appConfig)
        {
            // The element is cast to its concrete type to reach Value; a different element type
            // would throw an InvalidCastException.
            return ((TokenValidityPeriodElement)appConfig.GetApiSection().ApiTokenPeriod).Value;
        }

        /// <summary>
        /// Returns a validity period for user tokens.
        /// </summary>
        /// <returns>An expiration period, in minutes.</returns>
        public static double GetUserTokenValidityPeriod(this IAppConfigReader appConfig)
        {
            return ((TokenValidityPeriodElement)appConfig.GetApiSection().UserTokenPeriod).Value;
        }

        /// <summary>
        /// Returns the HTTPS API root path.
        /// </summary>
        /// <returns>An API root path.</returns>
        public static string GetApiRoot(this IAppConfigReader appConfig)
        {
            return appConfig.GetApiSection().ApiRoot.Value;
        }

        /// <summary>
        /// Returns an expected security token audience value.
        /// </summary>
        /// <returns>An audience value.</returns>
        public static string GetAudience(this IAppConfigReader appConfig)
        {
            if (appConfig is null)
            {
                throw new ArgumentNullException(nameof(appConfig));
            }
            return Uri.UriSchemeHttps + "://" + Fqdn.Value + "/" + appConfig.GetApiRoot() + "/directory";
        }

        /// <summary>
        /// The host name is resolved once per process and cached, so a later change to it is not
        /// seen until restart.
        /// </summary>
        private static readonly Lazy<string> Fqdn = new Lazy<string>(EnvironmentUtils.GetFqdn);
    }
}
