using System;
using System.Linq;
using System.Collections.Generic;

using Dratavo.CloudLink.Abstractions.LegacyContracts;
using Dratavo.CloudLink.Abstractions.LegacyContracts.Configuration;

namespace Dratavo.CloudLink.GrpcServer.Services
{
    /// <summary>
    ///     Implements HostAccess Validator.
    /// </summary>
    public class HostAccessValidator : IHostAccessValidator
    {
        private readonly IEnumerable<IAccessibleHostConfiguration> _accessibleHosts;

        public HostAccessValidator(IServiceConfigurationSection accessibleHosts)
        {
            // Only the host list is kept from the configuration section.
            _accessibleHosts = accessibleHosts.AccessibleHosts;
        }

        /// <summary>
        ///     Check whether provided <paramref name="hostName"/> is accessible in context of this instance
        ///     of Accessible Host Validator.
        /// </summary>
        /// <param name="hostName">Name of the host to validate.</param>
        /// <returns>true if Host name is accessible, false otherwise.</returns>
        public bool IsAccessible(string hostName)
        {
            // An empty list allows every host, even null; otherwise hostName must equal a
            // configured entry by ordinal comparison ignoring case, so null never matches.
            return !_accessibleHosts.Any() ||
                   _accessibleHosts.Count(h => h.HostName.Equals(hostName, StringComparison.OrdinalIgnoreCase)) > 0;
        }
    }
}
