/*
 * Holds the system configuration and product information fetched from an active instance. ToString
 * prints the class name, the product information and the system configuration, each on its own
 * line.
 */
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.Installer.Common.Services.Failover;

public class FailoverConfigInformation
{
    public ConfigSystemView SystemConfiguration { get; set; }
    public ProductInformationView ProductInformation { get; set; }

    public override string ToString()
    {
        return $"{nameof(FailoverConfigInformation)}{Environment.NewLine}{ProductInformation}{Environment.NewLine}{SystemConfiguration}";
    }
}
