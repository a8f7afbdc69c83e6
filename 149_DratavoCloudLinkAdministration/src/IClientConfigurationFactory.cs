using System;
using Dratavo.CloudLink.Common.Config;

namespace Dratavo.CloudLink.Administration
{
    public interface IClientConfigurationFactory
    {
        /// <summary>
        /// Returns the new client entry paired with its raw secret.
        /// </summary>
        Tuple<ClientConfigurationEntry, string> Create(string clientName);
    }
}
