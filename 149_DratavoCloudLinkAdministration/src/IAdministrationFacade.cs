using System;

namespace Dratavo.CloudLink.Administration
{
    /// <summary>
    /// The administration features the cmdlets call: clients, API settings, export and import.
    /// </summary>
    public interface IAdministrationFacade
    {
        Tuple<string, string> NewCloudLinkClient(string clientName);

        void RemoveCloudLinkClient(string clientIdOrName);

        void SetCloudLinkApiRoot(string apiRoot);

        void ExportCloudlinkConfig(string password, string path);

        void ImportCloudlinkConfig(string password, string path);

        void SetCloudLinkPort(int port);

        void SetCloudLinkTokenValidityPeriod(TokenType tokenType, double durationMilliseconds);

        void SetCloudLinkTokenSigner(string password, int validityPeriodDays);
    }
}
