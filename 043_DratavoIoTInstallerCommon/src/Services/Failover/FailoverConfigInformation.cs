/*
 * Pairs the system configuration and the product information read from a remote management server
 * into one object.
 */
using Dratavo.IoT.ManagementServer.WebEntities;

namespace Dratavo.IoT.Installer.Common.Services.Failover
{
    public class FailoverConfigInformation
    {
        public ConfigSystemView SystemConfiguration { get; set; }
        public ProductInformationView ProductInformation { get; set; }
    }
}
