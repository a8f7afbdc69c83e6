/*
 * Holds the server's port, base URI and HTTPS flag, and derives the device management endpoint
 * from them.
 */
namespace Dratavo.RemoteControl.Server.Core
{
    public class ServerConfiguration
    {
        public int Port { get; set; }

        public string BaseUri { get; set; }

        public bool UseHTTPS { get; set; }

        public string DeviceManagementUrl
        {
            get
            {
                if (string.IsNullOrEmpty(BaseUri))
                {
                    return (UseHTTPS ? "https" : "http") + "://localhost:" + Port + "/MobiControl/DeviceManagement/";
                }

                // BaseUri is joined as it stands, so it needs a trailing slash.
                return BaseUri + "DeviceManagement/";
            }
        }
    }
}
