namespace Dratavo.CloudLink.Contracts
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using Dratavo.CloudLink.Abstractions.LegacyContracts.Configuration;

    /// <summary>
    /// Builds the WCF hosts of one "agent.host" service entry (its factoryType).
    /// </summary>
    public interface IServiceFactory
    {
        IEnumerable<ServiceHost> Build(IServiceConfiguration configuration);
    }
}
