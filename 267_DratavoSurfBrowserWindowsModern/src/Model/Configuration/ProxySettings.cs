namespace Dratavo.SurfBrowser.WindowsModern.Model.Configuration
{
    /// <summary>
    /// Routing of traffic through the gateway (ERG).
    /// </summary>
    public class ProxySettings
    {
        public bool Enabled { get; set; }

        public string DeviceID { get; set; }

        public GatewaySettings GatewaySettings { get; set; }
    }
}
