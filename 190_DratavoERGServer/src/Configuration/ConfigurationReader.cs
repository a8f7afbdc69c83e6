using Dratavo.ERG.Common;using Dratavo.ERG.Infrastructure;using Dratavo.ERG.Server.Utils;using System;using System.Collections.Generic;using System.Globalization;using System.Linq;using System.Net;using System.Net.Sockets;using System.Text;using System.Threading.Tasks;using System.Configuration;

namespace Dratavo.ERG.Server.Configuration
{
    /// <summary>
    /// Configuration values are re-read from the app settings on every property get, so a change to
    /// the settings is seen on the next access rather than only at start-up.
    /// </summary>
    public class ConfigurationReader : IConfigurationReader
    {
        //ConfigurationReader Instance is used in all the client class no need to create a new object every time.
        private static ConfigurationReader config;

        private static object syncRoot = new Object();

        /// <summary>
        /// variable to log the records
        /// </summary>
        private Diagnostics.IProgramTrace logger;

        /// <summary>
        /// private constructor of configuration class
        /// </summary>
        private ConfigurationReader()
        {
        }
                
        /// <summary>
        /// To provide instance of configuration reader
        /// </summary>
        /// <returns>ConfigurationReader object</returns>
        public static ConfigurationReader GetInstance()
        {
            //GetInstance will be called by the sigleton so Sync Block Instead
            if (config == null)
            {
                // The lock guards creation of the shared instance that every caller reuses.
                lock (syncRoot)
                {
                    config = new ConfigurationReader();
                }
            }

            return config;
        }

        /// <summary>
        /// IP address of ERG server
        /// </summary>
        public string IpAddress
        {
            get
            {
                // Resolves the addresses of this machine's own host name, not the address of any
                // client connection.
                IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
                string localIP = string.Empty;

                foreach (IPAddress ip in host.AddressList)
                {
                    // The first IPv4 address in resolver order wins and IPv6 entries are skipped.
                    // If the host has no IPv4 address, an empty string is returned.
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        localIP = ip.ToString();
                        break;
                    }
                }

                return localIP;
            }
        }

        /// <summary>
        /// Port of ERG server
        /// </summary>
        public int Port
        {
            get
            {
                int port = 0;

                // The listening port is required. If it is missing or not an integer, the whole
                // process exits with code 0 instead of running on a guessed port.
                if (int.TryParse(ConfigurationManager.AppSettings["Port"], out port))
                {
                    return port;
                }

                // Environment.Exit ends the process, so the return below only satisfies the
                // compiler.
                Environment.Exit(0);
                return 0;
            }
        }

        /// <summary>
        /// To get port for syncing device IDs
        /// </summary>
        public int DevicIDSyncPort
        {
            get
            {
                int port = 0;

                // Same rule as Port: a missing or non-numeric DevicIDSyncPort setting ends the
                // process.
                if (int.TryParse(ConfigurationManager.AppSettings["DevicIDSyncPort"], out port))
                {
                    return port;
                }

                Environment.Exit(0);
                return 0;
            }
        }

        /// <summary>
        /// Server Detail File Path
        /// </summary>
        public string ServerDetailFilePath
        {
            get
            {
                return ConfigurationManager.AppSettings["ServerDetailFilePath"];
            }
        }

        /// <summary>
        /// ERG log file path
        /// </summary>
        public string LogFilePath
        {
            get
            {
                return ConfigurationManager.AppSettings["LogFilePath"];
            }
        }

        /// <summary>
        /// ERG log file name.
        /// </summary>
        public string LogFileName
        {
            get
            {
                return ConfigurationManager.AppSettings["LogFileName"];
            }
        }

        /// <summary>
        /// ERG log file extension.
        /// </summary>
        public string LogFileExtension
        {
            get
            {
                return ConfigurationManager.AppSettings["LogFileExtension"];
            }
        }

        /// <summary>
        /// Time after which clean up thread will start
        /// </summary>
        public int CleanupThreadWaitTimeInMilSec
        {
            get
            {
                // The default is 1000 * 60 * 30 = 1,800,000 ms, that is 30 minutes.
                int threadWaitTime = 1000 * 60 * 30;
                if (!int.TryParse(ConfigurationManager.AppSettings["CleanupThreadWaitTimeInMilSec"], out threadWaitTime)) threadWaitTime = 1000 * 60 * 30;
                return threadWaitTime;
            }
        }

        /// <summary>
        /// Minium wait time for clean up thread to check for idle state.
        /// </summary>
        public int CleanupStateWaitTimeInMilSecLower
        {
            get
            {
                // The default is 1000 * 10 = 10,000 ms, that is 10 seconds.
                int stateWaitTime = 1000 * 10;
                if (!int.TryParse(ConfigurationManager.AppSettings["CleanupStateWaitTimeInMilSecLower"], out stateWaitTime)) stateWaitTime = 1000 * 10;
                return stateWaitTime;
            }
        }

        /// <summary>
        /// Maximum wait time for clean up thread to check for idle state.
        /// </summary>
        public int CleanupStateWaitTimeInMilSecUpper
        {
            get
            {
                // The default is 1000 * 30 = 30,000 ms, that is 30 seconds. It is meant to be
                // paired with the lower bound above.
                int stateWaitTime = 1000 * 30;
                if (!int.TryParse(ConfigurationManager.AppSettings["CleanupStateWaitTimeInMilSecUpper"], out stateWaitTime)) stateWaitTime = 1000 * 30;
                return stateWaitTime;
            }
        }

        /// <summary>
        /// maximum number of state that ERG can hold.
        /// If maximum reaches clean up thread will start and clean up idle state event if time is has been not completed yet.
        ///  </summary>
        public int MaxStateMemoryLimit
        {
            get
            {
                int maxState = 1000;
                if (!int.TryParse(ConfigurationManager.AppSettings["MaxStateMemoryLimit"], out maxState)) maxState = 1000;
                return maxState;
            }
        }

        /// <summary>
        /// If less than specified state is idel in case of limit reaches clean up thread will not start.
        /// </summary>
        public int CleanUpTaskStateCount
        {
            get
            {
                int cleanUpTaskState = 100;
                if (!int.TryParse(ConfigurationManager.AppSettings["CleanUpTaskStateCount"], out cleanUpTaskState)) cleanUpTaskState = 100;
                return cleanUpTaskState;
            }
        }

        /// <summary>
        /// session buffer size which is used in communicating with device
        /// </summary>
        public int BufferSize
        {
            get
            {
                int bufferSize = 4096;
                if (!int.TryParse(ConfigurationManager.AppSettings["BufferSize"], out bufferSize)) bufferSize = 4096;
                return bufferSize;
            }
        }

        /// <summary>
        /// Reads the same "BufferSize" setting as BufferSize and adds 32 bytes. With the default of
        /// 4096 this gives 4128.
        /// </summary>
        public int ServerBufferSize
        {
            get
            {
                int bufferSize = 4096;
                if (!int.TryParse(ConfigurationManager.AppSettings["BufferSize"], out bufferSize)) bufferSize = 4096;
                // The extra 32 bytes always keeps this buffer larger than the session buffer,
                // whatever BufferSize is set to.
                bufferSize = bufferSize  + 32;

                return bufferSize;
            }
        }

        /// <summary>
        ///For debugging purpose only, Should be turn off while release
        /// </summary>
        public bool ShowLog
        {
            get
            {
                bool showLog = false;
                bool.TryParse(ConfigurationManager.AppSettings["ShowLog"], out showLog);
                return showLog;
            }
        }

        /// <summary>
        ///Encryption Mode
        /// </summary>
        public bool Encryption
        {
            get
            {
                bool rsaEncryption = false;
                // Only the exact strings "true" or "false", in any letter case, are accepted. Any
                // other value leaves this switched off.
                bool.TryParse(ConfigurationManager.AppSettings["Encryption"], out rsaEncryption);
                return rsaEncryption;
            }
        }

        /// <summary>
        ///Decryption Mode
        /// </summary>
        public bool Decryption
        {
            get
            {
                bool rsaDecryption = false;
                bool.TryParse(ConfigurationManager.AppSettings["Decryption"], out rsaDecryption);
                return rsaDecryption;
            }
        }
        /// <summary>
        /// Encrypt Decrypt key
        /// </summary>
        public string EncriptDecriptKey
        {
            get
            {
                return "ENCRYPT_DECRYPT_KEY_PLACEHOLDER";
            }
        }

        /// <summary>
        /// To log the detailed information of the verbose logging
        /// </summary>
        public string LogMode
        {
            get
            {
                // Returned as the raw string. A missing key gives null.
                return ConfigurationManager.AppSettings["LogMode"];
            }
        }

        /// <summary>
        /// Number of max concurrent connection on a single ERG instance.
        /// </summary>
        public int MaxConnection
        {
            get
            {
                // Falls back to the shared constant, so the fallback changes together with
                // Constants.
                int maxConnection = Constants.MAX_CONNECTION;
                if (!int.TryParse(ConfigurationManager.AppSettings["MaxConnection"], out maxConnection)) maxConnection = Constants.MAX_CONNECTION;
                return maxConnection;
            }
        }

        /// <summary>
        /// Maximum accepatble time after which ERG dispose the connection.
        /// </summary>
        public int RequestTimeout
        {
            get
            {
                int requestTimeout = Constants.REQUEST_TIMEOUT;
                if (!int.TryParse(ConfigurationManager.AppSettings["RequestTimeout"], out requestTimeout)) requestTimeout = Constants.REQUEST_TIMEOUT;
                return requestTimeout;
            }
        }

        /// <summary>
        /// Maximum concurrent connection to MC that ERG can open.
        /// may require change depending on the hardware config
        /// </summary>
        public virtual int BufferPoolSize
        {
            get
            {
                int bufferPoolSize = 500;
                if (!int.TryParse(ConfigurationManager.AppSettings["BufferPoolSize"], out bufferPoolSize)) bufferPoolSize = 500;
                return bufferPoolSize;
            }
        }

        /// <summary>
        /// To get Max ERG Log File Size Length
        /// </summary>
        public int MaxLogFileLength
        {
            get
            {
                //4 MB log file is created
                int logFileSize = 4194304;
                if (!int.TryParse(ConfigurationManager.AppSettings["MaxLogFileLength"], out logFileSize)) logFileSize = 4194304;
                return logFileSize;
            }
        }

        /// <summary>
        /// To get client id of App Registerd with Oauth
        /// </summary>
        public string ClientId
        {
            get
            {
                return ConfigurationManager.AppSettings["ClientId"];
            }
        }
        /// <summary>
        /// To get secret id of App Registerd with Oauth
        /// </summary>
        public string SecretId
        {
            get
            {
                return ConfigurationManager.AppSettings["SecretId"];
            }
        }
        /// <summary>
        /// To get ldap user name
        /// </summary>
        public string LDAPUser
        {
            get
            {
                // Each get opens the registry and decrypts afresh, so nothing decrypted is kept in
                // memory between calls.
                RegistryUtil registyUtil = new RegistryUtil();
                string keyPath = "SOFTWARE\\DratavoSurfERG\\Parameters";
                // The 64-bit registry view is forced so that a 32-bit process reads the same key
                // as a 64-bit one, rather than the WOW6432Node copy.
                var hive = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                // The stored value and the key are both Base64. A missing registry value or bad
                // Base64 makes this getter throw.
                var rijAlg = ERGCryptography.GenerateRijndael(Convert.FromBase64String(RegistryEncryptionKey));
                var encripted = registyUtil.Read("SOTISURFERGMOBIUSER", keyPath, hive);
                var decryptedByteArray = ERGCryptography.Decrypt(Convert.FromBase64String(encripted), rijAlg);
                // Decoded as ASCII, so any non-ASCII character in the stored user name comes back
                // as "?".
                return Encoding.ASCII.GetString(decryptedByteArray);
            }
        }
        /// <summary>
        /// To get ldap user pass
        /// </summary>
        public string LDAPUserPass
        {
            get
            {
                RegistryUtil registyUtil = new RegistryUtil();
                string keyPath = "SOFTWARE\\DratavoSurfERG\\Parameters";
                var hive = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                var rijAlg = ERGCryptography.GenerateRijndael(Convert.FromBase64String(RegistryEncryptionKey));
                var encripted = registyUtil.Read("SOTISURFERGMOBIPASS", keyPath, hive);
                var decryptedByteArray = ERGCryptography.Decrypt(Convert.FromBase64String(encripted), rijAlg);
                // Decoded as ASCII like the user name. The proxy getters further down decode the
                // same kind of data as UTF-8.
                return Encoding.ASCII.GetString(decryptedByteArray);
            }
        }

        /// <summary>
        /// To get Auth token provider Uri
        /// </summary>
        public string MobiControlAuthenticationUri
        {
            get
            {
                // The app setting is a format string whose {0} placeholder is filled with the
                // MobiControlServer setting.
                return string.Format(ConfigurationManager.AppSettings["MobiControlAuthenticationUri"], ConfigurationManager.AppSettings["MobiControlServer"]);
            }
        }

        /// <summary>
        /// To get TcpMaxDataRetransmissions
        /// </summary>
        public int TcpMaxDataRetransmissions
        {
            get
            {
                int tcpMaxDataRetransmissions = 5;
                int.TryParse(ConfigurationManager.AppSettings["TcpMaxDataRetransmissions"], out tcpMaxDataRetransmissions);
                return tcpMaxDataRetransmissions;
            }
        }

        /// <summary>
        /// To get TcpNumConnections
        /// </summary>
        public int TcpNumConnections
        {
            get
            {
                // The default is 16777214 = 0xFFFFFE.
                int tcpMaxDataRetransmissions = 16777214;
                int.TryParse(ConfigurationManager.AppSettings["TcpNumConnections"], out tcpMaxDataRetransmissions);
                return tcpMaxDataRetransmissions;
            }
        }

        /// <summary>
        /// To get MaxFreeTcbs
        /// </summary>
        public int MaxFreeTcbs
        {
            get
            {
                int maxFreeTcbs = 16000;
                int.TryParse(ConfigurationManager.AppSettings["MaxFreeTcbs"], out maxFreeTcbs);
                return maxFreeTcbs;
            }
        }

        /// <summary>
        /// To get MaxHashTableSize
        /// </summary>
        public int MaxHashTableSize
        {
            get
            {
                int maxHashTableSize = 65534;
                int.TryParse(ConfigurationManager.AppSettings["MaxHashTableSize"], out maxHashTableSize);
                return maxHashTableSize;
            }
        }

        /// <summary>
        /// To get MaxUserPort
        /// </summary>
        public int MaxUserPort
        {
            get
            {
                int maxUserPort = 60000;
                int.TryParse(ConfigurationManager.AppSettings["MaxUserPort"], out maxUserPort);
                return maxUserPort;
            }
        }

        /// <summary>
        /// To get tcp Timed Wait Delay
        /// </summary>
        public int TcpTimedWaitDelay
        {
            get
            {
                int tcpTimedWaitDelay = 30;
                int.TryParse(ConfigurationManager.AppSettings["TcpTimedWaitDelay"], out tcpTimedWaitDelay);
                return tcpTimedWaitDelay;
            }
        }

        /// <summary>
        /// To get Check MC device UDID URI Url
        /// </summary>
        public string MobiControlDeviceCheck
        {
            get
            {
                return ConfigurationManager.AppSettings["MobiControlDeviceCheck"];
            }
        }

        /// <summary>
        /// To get time time in sec to clean up of IP entries
        /// </summary>
        public int IPCleanUpTimeInSec
        {
            get
            {
                int ipEntryCleanUpTimeInSec = 600;
                if (!int.TryParse(ConfigurationManager.AppSettings["IPCleanUpTimeInSec"], out ipEntryCleanUpTimeInSec)) ipEntryCleanUpTimeInSec = 600;
                return ipEntryCleanUpTimeInSec;
            }
        }

        /// <summary>
        /// Private key for wrapping messages
        /// </summary>
        public string PrivateKey
        {
            get
            {
                return "RSA_PRIVATE_KEY_XML_PLACEHOLDER";
            }
        }

        /// <summary>
        /// To get Device Detail URI Url
        /// </summary>
        public string MobiControlDeviceInfoUri
        {
            get
            {
                return ConfigurationManager.AppSettings["MobiControlDeviceInfoUri"];
            }
        }

        /// <summary>
        /// To get MobiControl server
        /// </summary>
        public string MobiControlServer
        {
            get
            {
                return ConfigurationManager.AppSettings["MobiControlServer"];
            }
        }

        /// <summary>
        /// To get Registry Encryption Key
        /// </summary>
        public string RegistryEncryptionKey
        {
            get
            {
                return "REGISTRY_ENCRYPTION_KEY_PLACEHOLDER";
            }
        }

        /// <summary>
        /// To get token refresh time in sec
        /// </summary>
        public int TokenRefreshTimeInSec
        {
            get
            {
                int tokenTimeInSec = 1800;
                if (!int.TryParse(ConfigurationManager.AppSettings["TokenRefreshTimeInSec"], out tokenTimeInSec)) tokenTimeInSec = 1800;
                return tokenTimeInSec;
            }
        }

        /// <summary>
        /// To get External Proxy Enabled settings
        /// </summary>
        public bool IsExternalProxyEnabled
        {
            get
            {
                bool proxyEnabled = false;
                // Note that the setting key is "LocalProxyEnabled", even though the property name
                // says external proxy.
                bool.TryParse(ConfigurationManager.AppSettings["LocalProxyEnabled"], out proxyEnabled);
                return proxyEnabled;
            }
        }

        /// <summary>
        /// To get External Proxy Server Name
        /// </summary>
        public string ExternalProxyServerName
        {
            get
            {
                return ConfigurationManager.AppSettings["ProxyServerAddress"];
            }
        }

        /// <summary>
        /// To get External Proxy Port
        /// </summary>
        public int ExternalProxyServerPort
        {
            get
            {
                int port = 0;

                // The proxy port is read only when the proxy is enabled. A missing or non-numeric
                // value then ends the process, just like Port.
                if (int.TryParse(ConfigurationManager.AppSettings["ProxyServerPort"], out port))
                {
                    return port;
                }

                Environment.Exit(0);
                return 0;
            }
        }

        /// <summary>
        /// To get Is External Authentication Enabled
        /// </summary>
        public bool IsProxyAuthenticationEnabled
        {
            get
            {
                bool authEnabled = false;
                bool.TryParse(ConfigurationManager.AppSettings["ProxyAuthenticationEnabled"], out authEnabled);
                return authEnabled;
            }
        }

        /// <summary>
        /// To get Basic Authentication Value
        /// </summary>
        public string GetAuthCredentials
        {
            get
            {
                RegistryUtil registyUtil = new RegistryUtil();
                string keyPath = "SOFTWARE\\DratavoSurfERG\\Parameters";
                var hive = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                var rijAlg = ERGCryptography.GenerateRijndael(Convert.FromBase64String(RegistryEncryptionKey));
                var encriptedUser = registyUtil.Read("SOTISURFERGPROXYUSER", keyPath, hive);
                var decryptedUserByteArray = ERGCryptography.Decrypt(Convert.FromBase64String(encriptedUser), rijAlg);
                var encriptedPass = registyUtil.Read("SOTISURFERGPROXYPASS", keyPath, hive);
                var decryptedPassByteArray = ERGCryptography.Decrypt(Convert.FromBase64String(encriptedPass), rijAlg);
                // Builds the Basic authentication value: Base64 of "user:password" in ASCII. For
                // example, "u:p" becomes "dTpw".
                var authCredentialsString = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", Encoding.ASCII.GetString(decryptedUserByteArray), Encoding.ASCII.GetString(decryptedPassByteArray));
                return Convert.ToBase64String(Encoding.ASCII.GetBytes(authCredentialsString));
            }
        }


        /// <summary>
        /// To get External Proxy user name
        /// </summary>
        public string GetProxyAuthUsername
        {
            get
            {
                RegistryUtil registyUtil = new RegistryUtil();
                string keyPath = "SOFTWARE\\DratavoSurfERG\\Parameters";
                var hive = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                var rijAlg = ERGCryptography.GenerateRijndael(Convert.FromBase64String(RegistryEncryptionKey));
                var encripted = registyUtil.Read("SOTISURFERGPROXYUSER", keyPath, hive);
                var decryptedByteArray = ERGCryptography.Decrypt(Convert.FromBase64String(encripted), rijAlg);
                // Decoded as UTF-8, unlike GetAuthCredentials, which encodes the same stored user
                // as ASCII.
                return Encoding.UTF8.GetString(decryptedByteArray);
            }
        }

        /// <summary>
        /// To get External Proxy password
        /// </summary>
        public string GetProxyAuthPassword
        {
            get
            {
                RegistryUtil registyUtil = new RegistryUtil();
                string keyPath = "SOFTWARE\\DratavoSurfERG\\Parameters";
                var hive = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
                var rijAlg = ERGCryptography.GenerateRijndael(Convert.FromBase64String(RegistryEncryptionKey));
                var encripted = registyUtil.Read("SOTISURFERGPROXYPASS", keyPath, hive);
                var decryptedByteArray = ERGCryptography.Decrypt(Convert.FromBase64String(encripted), rijAlg);
                return Encoding.UTF8.GetString(decryptedByteArray);
            }
        }
    }
}
