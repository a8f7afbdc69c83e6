/*
 * Plain holder for the connection details a user types into the installer, with a derived base web
 * address.
 */
namespace Dratavo.Connect.Installer.Common {
    public class MsConnectionUserInput
    {
        public string Ip { get; set; }

        public string Port { get; set; }

        public string UserName { get; set; }

        public string UserPass { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string BaseUrl => $"https://{Ip ?? ""}/Connect/";
    }
}
