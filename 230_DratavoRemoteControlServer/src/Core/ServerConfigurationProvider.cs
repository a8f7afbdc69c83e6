/*
 * Keeps one process-wide server configuration in a lazily created singleton guarded by a lock. On
 * first use, GetInstance builds it from the service element of the application's XML config file.
 * If loading fails, it falls back to plain HTTP on port 80 and logs the error. Initialize creates
 * the instance if needed and replaces its configuration, overriding whatever was loaded, and later
 * GetInstance calls return that replacement without reading the file.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Dratavo.RemoteControl.Logging;

namespace Dratavo.RemoteControl.Server.Core
{
    /// <summary>
    /// The provider.
    /// </summary>
    public class ServerConfigurationProvider
    {
        /// <summary>
        /// Configuration. 
        /// </summary>
        public ServerConfiguration Configuration { get; private set; }

        /// <summary>
        /// Provider instance.
        /// </summary>
        private static ServerConfigurationProvider _provider;

        /// <summary>
        /// Sync lock. 
        /// </summary>
        private static readonly object SyncLock = new object();

        /// <summary>
        /// Initialize provider.
        /// </summary>
        /// <param name="config"> Server configuration. </param>
        public static void Initialize(ServerConfiguration config)
        {
            lock (SyncLock)
            {
                if (_provider == null)
                {
                    _provider = new ServerConfigurationProvider();
                }

                _provider.Configuration = config;
            }
        }

        /// <summary>
        /// Retrieve provider.
        /// </summary>
        /// <returns> Server configuration provider. </returns>
        public static ServerConfigurationProvider GetInstance()
        {
            lock (SyncLock)
            {
                if (_provider == null)
                {
                    _provider = new ServerConfigurationProvider();
                    // The instance is stored before loading, so a failed load still leaves it set
                    // and the file is never read again.
                    try
                    {
                        _provider.Configuration = loadConfiguration();
                    }
                    catch (Exception e)
                    {
                        // Reached on a missing file, a missing service element, or an https or
                        // port value that cannot be parsed.
                        _provider.Configuration = new ServerConfiguration() { Port = 80, UseHTTPS = false };
                        Logger.Error("Error parsing configuration file: " + e); 
                    }
                }

                return _provider;
            }
        }

        /// <summary>
        /// Loads configuration information from XML configuration file.
        /// </summary>
        private static ServerConfiguration loadConfiguration()
        {
            var retVal = new ServerConfiguration();
            // The AppDomain's configured file takes precedence; otherwise the entry assembly's
            // path plus .config is used.
            var fileName = (string)AppDomain.CurrentDomain.GetData("APP_CONFIG_FILE") ?? System.Reflection.Assembly.GetEntryAssembly().Location + ".config";
            var xdoc = XDocument.Load(fileName);

            var serviceElement = xdoc.XPathSelectElement("/configuration/dratavo.host/service");

            if (serviceElement != null)
            {
                var port = serviceElement.Attribute("port");
                var useHTTPS = serviceElement.Attribute("https");

                if (useHTTPS != null)
                {
                    // bool.Parse accepts only true or false text, ignoring case; anything else
                    // throws and triggers the fallback in GetInstance.
                    bool usehttps = bool.Parse(useHTTPS.Value);
                    if (usehttps)
                    {
                        retVal.UseHTTPS = true; 
                    }
                }

                if (port != null)
                {
                    retVal.Port = int.Parse(port.Value);
                }
            }
            else
            {
                throw new Exception("Error loading configuration section dratavo.host/service");
            }

            // A missing, zero or negative port becomes 443 whatever the HTTPS flag says; for
            // example, https="false" with no port gives HTTP on port 443.
            if (retVal.Port <= 0)
            {
                retVal.Port = 443;
            }

            return retVal;
        }
    }
}
