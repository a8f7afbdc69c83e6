/*
 * Builds the hosting setup for the remote ADCS manager service. Build first overwrites the
 * supplied configuration's contract and implementation types with the remote ADCS service pair. It
 * also fills in a default path when none is set. It then returns a single host made by
 * ServiceFactoryHelper from that changed configuration.
 */
namespace Dratavo.CloudLink.Services.CertificateManagement
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.ServiceModel;
    using ServiceHost = System.ServiceModel.ServiceHost;

    using Contracts;
    using Contracts.Configuration;
    using Contracts.CertificateManagement;

    /// <summary>
    /// Service factory to create specific host instances.
    /// </summary>
    public class RemoteAdcsManagerServiceFactory : IServiceFactory
    {
        public IEnumerable<ServiceHost> Build(IServiceConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            // Changes the caller's configuration object in place. The host is built from these
            // updated values, so this step must come first.
            UpdateConfiguration(configuration);
            return new[]
            {
                ServiceFactoryHelper.Build(configuration),
            };
        }

        private static void UpdateConfiguration(IServiceConfiguration configuration)
        {
            configuration.ContractType = typeof(IRemoteAdcsManagerService);
            configuration.InstanceType = typeof(RemoteAdcsManagerService);

            // Only an empty or null path is replaced; a configured path is kept.
            if (string.IsNullOrEmpty(configuration.Path))
            {
                // Formats to "CLA/RADCS".
                configuration.Path = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", "CLA", "RADCS");
            }
        }
    }
}
