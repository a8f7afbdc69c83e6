/*
 * Builds the single WCF host for the remote security token service context. Build fills in the
 * contract and implementation types on the given configuration, which it changes in place, and
 * gives it a default path. It then hands the configuration to ServiceFactoryHelper.Build and
 * returns a one-element sequence.
 */
namespace Dratavo.CloudLink.Services.SecurityTokens
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.ServiceModel;
    using Dratavo.CloudLink.Contracts;
    using Dratavo.CloudLink.Abstractions.LegacyContracts;
    using Dratavo.CloudLink.Contracts.Configuration;
    using Dratavo.CloudLink.Abstractions.LegacyContracts.Configuration;
    using Dratavo.CloudLink.Contracts.SecurityTokens;

    #endregion

    public class RemoteSecurityTokenServiceContextServiceFactory : IServiceFactory
    {
        #region Implementation of IServiceFactory

        /// <summary>
        /// Returns the <see cref="ServiceHost"/> instances hosting the remote security token service context.
        /// </summary>
        /// <param name="configuration">The service configuration.</param>
        /// <returns>Returns the hosts of <see cref="IRemoteSecurityTokenServiceContext"/>.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="configuration"/> is <see langword="null"/>.</exception>
        public IEnumerable<ServiceHost> Build(IServiceConfiguration configuration)
        {
            if (configuration == null)
                throw new ArgumentNullException(nameof(configuration));

            // Must run before ServiceFactoryHelper.Build, which reads ContractType, InstanceType
            // and Path from the configuration.
            UpdateConfiguration(configuration);
            return new[] {ServiceFactoryHelper.Build(configuration)};
        }

        private static void UpdateConfiguration(IServiceConfiguration configuration)
        {
            configuration.ContractType = typeof(IRemoteSecurityTokenServiceContext);
            configuration.InstanceType = typeof(RemoteSecurityTokenServiceContext);
            // A configured path is kept; only a null or empty one is replaced by the two literal
            // segments joined with a slash.
            if (string.IsNullOrEmpty(configuration.Path))
            {
                configuration.Path = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", "CLA", "RSTSC");
            }
        }

        #endregion
    }
}
