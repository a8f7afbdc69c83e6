namespace Dratavo.SurfBrowser.WindowsModern.Model
{
    /// <summary>
    /// Body of the requests to the web filter (category) service.
    /// </summary>
    public class UrlFilterRequestBody
    {
        public string DeviceId { get; set; }

        public string AgentVersion { get; set; }

        public string RegistrationCode { get; set; }

        public string InstallationId { get; set; }

        public string Url { get; set; }
    }
}
