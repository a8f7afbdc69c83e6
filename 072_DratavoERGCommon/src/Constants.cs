namespace Dratavo.ERG.Common
{
    /// <summary>
    /// Class to hold constants
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Maximum allowed connections
        /// </summary>
        public static readonly int MAX_CONNECTION = 5000;

        /// <summary>
        /// The message to display when the service is already running
        /// </summary>
        public static readonly string SERVER_RUNNNING_MESSAGE = "The server is already running.";

        /// <summary>
        /// The message showing the port and address the server is running on
        /// </summary>        
        public static readonly string SERVER_RUNNING_ADDRESS = "Server running on port {0} at address {1}.";

        /// <summary>
        /// Timeout for the request in milliseconds
        /// </summary>
        public static readonly int REQUEST_TIMEOUT = 30000;

        /// <summary>
        /// The error message when an exception occured at the time of BeginSend/Receive
        /// </summary>
        public static readonly string ERROR_MESSAGE_FOR_SOCKET_BEGIN_OPRATION_FAILURE = "Following Error occured at Socket {0} for Request: {1} .\nError Message: {2}\nStack Trace: {3}\n\n";

        /// <summary>
        /// The error message when an exception occured at the time of EndSend/Receive
        /// </summary>
        public static readonly string ERROR_MESSAGE_FOR_SOCKET_END_OPRATION_FAILURE = "Following Error occured at Socket {0} .\nError Message: {1}\nStack Trace: {2}\n\n";

        /// <summary>
        /// Application Log Path
        /// </summary>
        public static readonly string LOG_FILE_PATH_KEY = "LogFilePath";

        /// <summary>
        /// Application Log Name
        /// </summary>
        public static readonly string LOG_FILE_NAME_KEY = "LogFileName";

        /// <summary>
        /// Wait time for the cleanup thread, in milliseconds. This holds the settings key name, not
        /// the wait time.
        /// </summary>
        public static readonly string CLEANUP_THREAD_WAIT_TIME_IN_MILSEC_KEY = "CleanupThreadWaitTimeInMilSec";

        /// <summary>
        /// Settings key for how many minutes a state is kept before cleanup may remove it.
        /// </summary>
        public static readonly string CLEANUP_STATE_WAIT_TIME_IN_MIN = "CleanupStateWaitTimeInMin";

        /// <summary>
        /// Settings key for the memory limit that applies to stored state.
        /// </summary>
        public static readonly string MAX_STATE_MEMORY_LIMIT = "MaxStateMemoryLimit";

        /// <summary>
        /// Settings key for the count used by the cleanup task.
        /// </summary>
        public static readonly string CLEANUP_TASK_STATE_COUNT = "CleanUpTaskStateCount";

        /// <summary>
        /// Dummy MobiControl Authentication Url
        /// </summary>
        public static readonly string DummyMobiControlAuthenticationUri = "http://server.com/val";

        /// <summary>
        /// Dummy MobiControl Device Info Url
        /// </summary>
        public static readonly string DummyMobiControlDeviceInfoUri = "http://server.com/dev";

        /// <summary>
        /// Placeholder device sync address on the same test host as the other dummy addresses.
        /// </summary>
        public static readonly string DummyDeviceSyncUri = "http://server.com/ipv";

        public static readonly string DummyDeviceClearUri = "http://server.com/clear";

        /// <summary>
        /// Format arguments are username then password. The values are inserted as given, so any
        /// URL encoding has to happen before formatting.
        /// </summary>
        public static readonly string LDAPPostContentForAdmin = "grant_type=password&username={0}&password={1}";

        /// <summary>
        /// Same as the admin body but adds the ERG scope.
        /// </summary>
        public static readonly string LDAPPostContent = "grant_type=password&username={0}&password={1}&scope=ERG";

        /// <summary>
        /// Prefix for log lines, with the device id first and the request id second.
        /// </summary>
        public static readonly string CLIENTINFO_FOR_LOGGING = "Device Id: {0} : RequestId: {1} : ";

        public static readonly int KeySize = 128;

        /// <summary>
        /// Name of the key container. Changing it means keys stored under the old name are no
        /// longer found.
        /// </summary>
        public static readonly string KeyContainerName = "Dratavo Surf Proxy";

        /// <summary>
        /// Status line from arguments 0 and 1, then an empty line, then body 2.
        /// </summary>
        public static readonly string PublicKeyResponse = "HTTP/1.1 {0} - {1}\r\n\r\n{2}";

        public static readonly string TimeOutError = "Time Out for Request {0} : {1}";

        /// <summary>
        /// The three sync addresses repeat the base URL joined with the relative names below.
        /// </summary>
        public static readonly string DummyServerSyncGetAllUri = "http://server.com/getall";
        public static readonly string DummyServerSyncAddUri = "http://server.com/add";
        public static readonly string DummyServerSyncRemoveUri = "http://server.com/remove";

        /// <summary>
        /// Server data sync uris
        /// </summary>
        public static readonly string SERVER_DATA_SYNC_BASE_URL = " http://server.com/";
        /// <summary>
        /// Relative paths that get appended to the base sync URL.
        /// </summary>
        public static readonly string SERVER_DATA_SYNC_GETALL = "getall";
        public static readonly string SERVER_DATA_SYNC_ADD = "add";
        public static readonly string SERVER_DATA_SYNC_REMOVE = "remove";

        /// <summary>
        /// Declared const, so its value is built into any assembly that references it.
        /// </summary>
        public const string ServiceName = "DRATAVO surf ERG";

    }
}
