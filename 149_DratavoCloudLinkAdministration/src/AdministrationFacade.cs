using System;
using Dratavo.CloudLink.Common;

namespace Dratavo.CloudLink.Administration
{
    /// <summary>
    /// Wrapper for all features offered by Cloudlink Administration by encasulating the Client, ApiRoot, ConfigFile sections.
    /// </summary>
    internal sealed class AdministrationFacade : IAdministrationFacade
    {
        private readonly ClientSectionHandler _clientSectionHandler;
        private readonly ApiSectionHandler _apiSectionHandler;
        private readonly ConfigFileHandler _configFileHandler;

        /// <summary>
        /// Initializes a new instance of <see cref="AdministrationFacade"/>.
        /// </summary>
        /// <param name="clientSectionHandler"><see cref="ClientSectionHandler"/> fecilitating access to the <see cref="ClientConfigurationCollection"/>.</param>
        /// <param name="apiSectionHandler"><see cref="ApiSectionHandler"/> fecilitating access to the <see cref="ApiSection"/>.</param>
        /// <param name="configFileHandler"><see cref="ConfigFileHandler"/> fecilitating access to export and import.</param>
        public AdministrationFacade(ClientSectionHandler clientSectionHandler, ConfigFileHandler configFileHandler, ApiSectionHandler apiSectionHandler)
        {
            // All three handlers are required; a null argument throws at construction.
            _clientSectionHandler = clientSectionHandler ?? throw new ArgumentNullException("clientSectionHandler");
            _configFileHandler = configFileHandler ?? throw new ArgumentNullException("configFileHandler");
            _apiSectionHandler = apiSectionHandler ?? throw new ArgumentNullException("apiSectionHandler");
        }

        /// <summary>
        /// Creates a new client with the given name.
        /// </summary>
        /// <param name="clientName">Unqiue name for client.</param>
        /// <returns>Client's auto generated id paired with the raw secret.</returns>
        public Tuple<string, string> NewCloudLinkClient(string clientName)
        {
            // The raw secret in the returned tuple is the only place it appears in plain form,
            // because the configuration stores just its salted hash.
            return _clientSectionHandler.AddClient(clientName);
        }

        /// <summary>
        /// Removes a client with the given id or name from the configuration file.
        /// </summary>
        /// <param name="clientIdOrName">Id(if exists) or name of the client.</param>
        public void RemoveCloudLinkClient(string clientIdOrName)
        {
            // The argument is matched against either the id or the name of the client.
            _clientSectionHandler.RemoveClient(clientIdOrName);
        }

        /// <summary>
        /// Sets the api root in the configuration file.
        /// </summary>
        /// <param name="apiRoot">Api root string to be set.</param>
        public void SetCloudLinkApiRoot(string apiRoot)
        {
            _apiSectionHandler.SetApiRoot(apiRoot);
        }

        /// <summary>
        /// Encrypts the cloudlink configuration file and exports it to the given path.
        /// </summary>
        /// <param name="password">Password used to encrypt file.</param>
        /// <param name="path">Path to export file.</param>
        public void ExportCloudlinkConfig(string password, string path)
        {
            // The output file holds the Api and Clients sections encrypted under a key derived
            // from the password.
            _configFileHandler.EncryptFile(password, path);
        }

        /// <summary>
        /// Decrypts the cloudlink configuration file from the given path.
        /// </summary>
        /// <param name="password">Password used to decrypt file.</param>
        /// <param name="path">Path to the cloudlink config file to be decrypted.</param>
        public void ImportCloudlinkConfig(string password, string path)
        {
            // Replaces the Api and Clients sections in the current configuration with the contents
            // of the imported file.
            _configFileHandler.DecryptFile(password, path);
        }

        /// <summary>
        /// Sets the cloudlink API https port in the cloudlink config.
        /// </summary>
        /// <param name="port">Port to be used as https for cloudlink API.</param>
        public void SetCloudLinkPort(int port)
        {
            // The port is passed to the API section handler without any check here.
            _apiSectionHandler.SetHttpsPort(port);
        }

        /// <summary>
        /// Sets the cloudlink API token validity period in the cloudlink config.
        /// </summary>
        /// <param name="tokenType">JWT token type.</param>
        /// <param name="durationMilliseconds">Duration in milliseconds for which token should be valid.</param>
        public void SetCloudLinkTokenValidityPeriod(TokenType tokenType, double durationMilliseconds)
        {
            // The duration is given in milliseconds, for example 3600000 for one hour.
            _apiSectionHandler.SetTokenValidityPeriod(tokenType, durationMilliseconds);
        }

        /// <summary>
        /// Sets the cloudlink API certificate.
        /// </summary>
        /// <param name="password">Password for certificate file.</param>
        /// <param name="validityPeriodDays">Validity period.</param>
        public void SetCloudLinkTokenSigner(string password, int validityPeriodDays)
        {
            // The password and validity period, in days, are forwarded to the API section handler.
            _apiSectionHandler.SetCertificate(password, validityPeriodDays);
        }
    }
}
