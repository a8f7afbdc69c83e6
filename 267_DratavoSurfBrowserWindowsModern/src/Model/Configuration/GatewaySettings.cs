using System.Collections.Generic;

namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Address of the gateway (ERG) and the hosts routed through it.
    /// </summary>
    public class GatewaySettings
    {
        public bool Enabled { get; set; }

        public string GatewayIp { get; set; }

        public int GatewayPort { get; set; }

        public List<string> GatewayRoutingUrls { get; set; }
    }
}
