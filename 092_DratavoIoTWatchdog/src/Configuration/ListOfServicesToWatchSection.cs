/*
 * Parses the ListOfServicesToWatch config section into ServiceConfig entries, one per child
 * element, in document order. That order later sets the row order on the form.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Xml;

namespace Dratavo.IoT.Watchdog.Configuration
{
    class ListOfServicesToWatchSection : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {            
            List<ServiceConfig> services = new List<ServiceConfig>();

            foreach(XmlNode node in section.ChildNodes)
            {                
                // Text and comment nodes have no attribute collection and are skipped; each
                // element must carry both ServiceName and ComputerName.
                if (!(node.Attributes is null))
                {
                    string serviceName = node.Attributes["ServiceName"].Value;
                    string computerName = node.Attributes["ComputerName"].Value;
                    services.Add(new ServiceConfig() { ServiceName= serviceName, ComputerName= computerName });
                }
            }
            return services;
        }
    }
}
