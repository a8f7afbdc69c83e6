namespace Dratavo.CloudLink.Services
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dratavo.CloudLink.Contracts;
    using Dratavo.CloudLink.Abstractions.LegacyContracts;
    using Dratavo.CloudLink.Contracts.Configuration;
    using Dratavo.CloudLink.Abstractions.LegacyContracts.Configuration;

    #endregion

    /// <summary>
    ///     HostAccessValidator provide method for checking if host names are enabled to use.
    /// </summary>
    public class HostAccessValidator : IHostAccessValidator
    {
        #region  Readonly & Static Fields

        /// <summary>
        /// An empty sequence means no restriction at all.
        /// </summary>
        private readonly IEnumerable<IAccessibleHostConfiguration> _accessibleHosts;

        #endregion

        public HostAccessValidator()
        {
            // The list is taken from the configuration section once, when the instance is built.
            _accessibleHosts =
                CommonServiceLocator.ServiceLocator.Current.GetInstance<IServiceConfigurationSection>()
                    .AccessibleHosts;
        }

        #region Implementation of IHostAccessValidator

        /// <summary>
        /// Checks if the host name is accessible for requests.
        /// </summary>
        /// <param name="hostName">The host name.</param>
        /// <returns>True if the host name is accessible. Else, false.</returns>
        public bool IsAccessible(string hostName)
        {
            // Every host is allowed when the list is empty. Otherwise the match is
            // case-insensitive, so "STS01" matches "sts01". A null hostName never matches.
            return !_accessibleHosts.Any() || (new List<IAccessibleHostConfiguration>(_accessibleHosts).Count(
                       h => h.HostName.Equals(
                           hostName,
                           StringComparison.OrdinalIgnoreCase)) > 0);
        }

        #endregion
    }
}
