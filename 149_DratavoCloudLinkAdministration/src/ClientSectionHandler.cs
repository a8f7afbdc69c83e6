using System;
using System.Linq;
using Dratavo.CloudLink.Common;
using Dratavo.CloudLink.Common.Config;

namespace Dratavo.CloudLink.Administration
{
    /// <summary>
    /// Adds and removes entries of the "Clients" section; every change rewrites the section and saves the file.
    /// </summary>
    internal class ClientSectionHandler
    {
        private const string ClientsSectionName = "Clients";
        private readonly IAppConfig _appConfig;
        private readonly IClientConfigurationFactory _clientConfigurationFactory;

        public ClientSectionHandler(IAppConfig appConfig, IClientConfigurationFactory clientConfigurationFactory)
        {
            _appConfig = appConfig ?? throw new ArgumentNullException(nameof(appConfig));
            _clientConfigurationFactory = clientConfigurationFactory ?? throw new ArgumentNullException(nameof(clientConfigurationFactory));
        }

        /// <summary>
        /// Adds a client, replacing one of the same name; returns its id and raw secret.
        /// </summary>
        public Tuple<string, string> AddClient(string clientName)
        {
            var (entry, secret) = _clientConfigurationFactory.Create(clientName);
            var section = CopyClients(c => c.Name != clientName);
            section.Information.Add(new ClientConfigurationElement(entry.Name, entry.Id, entry.Salt, entry.Hash));
            _appConfig.SetSection(section);
            return Tuple.Create(entry.Id, secret);
        }

        /// <summary>
        /// Removes the client whose id or name is given.
        /// </summary>
        public void RemoveClient(string clientIdOrName)
        {
            if (!_appConfig.GetCloudLinkClients().Any(c => IsMatch(c, clientIdOrName)))
            {
                throw new UserVisibleException(string.Format(AdministrationResources.ClientNotFound, clientIdOrName));
            }

            _appConfig.SetSection(CopyClients(c => !IsMatch(c, clientIdOrName)));
        }

        private static bool IsMatch(ClientConfigurationEntry client, string clientIdOrName)
        {
            return client.Id == clientIdOrName || client.Name == clientIdOrName;
        }

        /// <summary>
        /// A new section holding the existing clients that pass the filter (none when the file has no "Clients" section).
        /// </summary>
        private ClientConfigurationSection CopyClients(Func<ClientConfigurationEntry, bool> keep)
        {
            var section = new ClientConfigurationSection { Information = new ClientConfigurationCollection() };
            if (_appConfig.FindSection<ClientConfigurationSection>(ClientsSectionName) != null)
            {
                foreach (var client in _appConfig.GetCloudLinkClients().Where(keep))
                {
                    section.Information.Add(new ClientConfigurationElement(client.Name, client.Id, client.Salt, client.Hash));
                }
            }

            return section;
        }
    }
}
