/*
 * Runs a handshake with a gateway over raw TCP sockets and keeps every result in the static
 * ErgSettingsProvider, where later steps and other classes read it. SetProxyConfiguration must
 * succeed first, because it fills in the gateway address, port and device id that
 * IsProxySettingsEnabled checks and every socket call uses. Initialize then runs four steps in
 * order: fetch the server public key, wrap a fresh AES key with it, send the wrapped key with the
 * local IPv4 address to get a token, and send an encrypted device request that carries that token.
 * Each step opens its own connection, and most failures are logged, not thrown.
 */
using Dratavo.SurfBrowser.WindowsModern.Abstractions;
using Dratavo.SurfBrowser.WindowsModern.Logging;
using Dratavo.SurfBrowser.WindowsModern.Implementation.Service;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace Dratavo.SurfBrowser.WindowsModern.Implementation.Utilities
{
    /// <summary>
    /// Proxy client to send proxy calls to ERG
    /// </summary>
    public class ProxyClient : IProxyClient
    {
        /// <summary>
        /// A blank line between the header block and the body; MakeIpvCall splits responses on it,
        /// so the status text is in the first part and the token in the second.
        /// </summary>
        private const string ClearCallProxyResponse = "\r\n\r\n";
        private const string DeviceCallRequest = "GET http://server.com/dev HTTP/1.1\r\n";
        private const string HostAndConnectionHeader = "Host: server.com\r\n";
        private const string DeviceIdHeader = "deviceId: ";
        private const string KeepAliveHeader = "Connection: Keep-Alive\r\n";
        private const string GzipAcceptHeader = "Accept-Encoding: gzip\r\n";
        //Clear and ipv call Request
        private const string ClearCallRequest = "GET http://server.com/clear  HTTP/1.1";
        /// <summary>
        /// Responses are searched for this status text with Contains, so it may appear anywhere in
        /// a received chunk.
        /// </summary>
        private const string ProxyResponse = "HTTP/1.1 200 - OK";
        private const string ResponseDelimiter = "\r\n";
        private const string XRequestedWithHeader = "X-Requested-With";
        private const string JsonContentType = "application/json";
        private const string XRequestedWithValue = "net.dratavo.surf";
        /// <summary>
        /// Each Receive reads at most this many bytes, so a longer response is handled one chunk at
        /// a time.
        /// </summary>
        private const int BufferSize = 1024;
        /// <summary>
        /// Given to Aes.KeySize, which counts bits, so the session key is 16 bytes long.
        /// </summary>
        private const int SessionKeySize = 128;
        private const string Ipv4CallRequestPartOne = "GET http://server.com/ipv HTTP/1.1\r\n"; //Request part 1
        private const string Ipv4CallDelimiter = "\r\n"; //Delimiter
        //Request Headers 
        private const string IpAddressHeader = "ipaddress: ";
        private const string SessionHeader = "session: ";
        private readonly ISurfPayloadService _surfPayloadService;
        private readonly ITraceLogger _logger;
        private readonly INetworkMonitorService _networkMonitorService;
        private readonly ICryptoService _cryptoService;

        /// <summary>
        /// Initializes new instance of ProxyClient
        /// </summary>
        /// <param name="payloadService"></param>
        /// <param name="logger"></param>
        /// <param name="networkMonitorService"></param>
        /// <param name="cryptoService"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public ProxyClient(ISurfPayloadService payloadService, ITraceLogger logger, INetworkMonitorService networkMonitorService, 
            ICryptoService cryptoService)
        {
            _surfPayloadService = payloadService ?? throw new ArgumentNullException(nameof(payloadService));
            _networkMonitorService = networkMonitorService ?? throw new ArgumentNullException(nameof(networkMonitorService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _cryptoService = cryptoService ?? throw new ArgumentNullException(nameof(cryptoService));
        }
        /// <summary>
        /// Sets the proxy configuration using the gateway settings from the payload configuration.
        /// </summary>
        /// <remarks>
        /// If the proxy configuration is invalid, proxy settings are not updated and a log message is written.
        /// If an exception occurs, the exception is caught and a log message is written.
        /// </remarks>
        public void SetProxyConfiguration()
        {
            try
            {
                // The null-conditional chain turns a missing config at any level into null, which
                // takes the early return below.
                var proxySetting = _surfPayloadService.GetPayloadConfig()?.CvPayloadList?.ProxySettings;
                if (proxySetting == null || !proxySetting.Enabled)
                {
                    _logger.Info("GatewaySettings is null or disabled in proxy configuration");
                    return;
                }

                // Every check from here on returns before anything is written, so
                // ErgSettingsProvider keeps its earlier values when the configuration is rejected.
                if (proxySetting?.GatewaySettings == null)
                {
                    _logger.Error("GatewaySettings is null in proxy configuration");
                    return;
                }
                // The IP is trimmed before the test, so a value made only of spaces counts as
                // empty.
                if(string.IsNullOrEmpty(proxySetting.GatewaySettings.GatewayIp.Trim()))
                {
                    _logger.Error("Gateway IP is null or empty in proxy configuration");
                    return;
                }
                if(proxySetting.GatewaySettings.GatewayPort <= 0)
                {
                    _logger.Error("GatewayPort is not valid in proxy configuration");
                    return;
                }
                if(string.IsNullOrEmpty(proxySetting.DeviceID.Trim()))
                {
                    _logger.Error("DeviceID is null or empty valid in proxy configuration");
                    return;
                }

                // The configured value may be a literal IP or a host name. ResolveAddress returns
                // null when it cannot produce an IPv4 address, and IsProxySettingsEnabled then
                // reports the proxy as disabled.
                ErgSettingsProvider.ErgHostIp = ResolveAddress(proxySetting?.GatewaySettings?.GatewayIp?.Trim());
                ErgSettingsProvider.ErgPort = proxySetting?.GatewaySettings?.GatewayPort ?? 0;
                ErgSettingsProvider.DeviceId = proxySetting?.DeviceID;
            }
            catch (Exception ex)
            {   
                _logger.Error("Error occured while setting proxy configuration" + ex);
            }
        }

        /// <summary>
        /// Checks if the proxy is enabled or not
        /// </summary>
        /// <returns></returns>
        public bool IsProxySettingsEnabled()
        {
            try
            {
                var cvPayload = _surfPayloadService.GetPayloadConfig()?.CvPayloadList?.ProxySettings;
                var deviceId = _surfPayloadService.GetPayloadConfig()?.CvPayloadList?.ProxySettings?.DeviceID;

                // Both flags are turned into text and parsed back, so each must print as "True"
                // for the check to pass. The last two conditions hold only after
                // SetProxyConfiguration has stored a host and a positive port, so this returns
                // false until then.
                if (bool.TryParse(cvPayload?.Enabled.ToString(), out var enabled) && enabled &&
                    bool.TryParse(cvPayload?.GatewaySettings?.Enabled.ToString(), out var gateway_enabled) && gateway_enabled &&
                    !string.IsNullOrEmpty(deviceId) && ErgSettingsProvider.ErgHostIp != null && ErgSettingsProvider.ErgPort > 0)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error occured while checking proxy configuration" + ex);
            }

            return false;
        }

        /// <summary>
        /// Checks the gateway and initliazes the proxy client
        /// </summary>
        /// <returns></returns>
        public void Initialize()
        {
            try
            {
                // The order matters: GetPublicKey stores the key that GenerateSession reads, and
                // MakeIpvCall stores the Token that SendDeviceAuthRequest encrypts with. An
                // exception from any step skips the steps after it.
                GetPublicKey();
                var session = GenerateSession(ErgSettingsProvider.PublicKeyFromServer);
                MakeIpvCall(session);
                SendDeviceAuthRequest();
            }
            catch (Exception ex)
            {
                _logger.Error("Error while Initializing Proxy client : " + ex);
            }
        }

        /// <summary>
        /// Establishes a connection to the gateway and retrieves the server's public key.
        /// </summary>
        public void GetPublicKey()
        {
            // Sent as raw bytes over a new socket with no HTTP client involved, so the server sees
            // exactly this text.
            var serverRequestString = new StringBuilder(ClearCallRequest);
            var request = Encoding.UTF8.GetBytes(serverRequestString.ToString());

            try
            {
                var ipEndPoint = new IPEndPoint(ErgSettingsProvider.ErgHostIp, ErgSettingsProvider.ErgPort);

                // The socket is IPv4 only, so ErgHostIp must be an IPv4 address. ResolveAddress
                // picks only IPv4 results when it resolves a name.
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    socket.Connect(ipEndPoint);
                    socket.Send(request);  

                    var buffer = new byte[BufferSize];
                    int bytesRead;

                    // The loop ends when the server closes the connection and Receive returns 0.
                    // Every chunk that holds the status text overwrites the stored key with the
                    // rest of that chunk, trimmed. For example, "HTTP/1.1 200 - OK\r\nabc;def"
                    // stores "abc;def".
                    while ((bytesRead = socket.Receive(buffer)) > 0)
                    {
                        string responsePart = Encoding.UTF8.GetString(buffer, 0, bytesRead);

                        if (responsePart.Contains(ProxyResponse))
                        {
                            _logger.Info("Clear Call Success --->");
                            ErgSettingsProvider.PublicKeyFromServer = responsePart.Replace(ProxyResponse, string.Empty).Trim();
                        }
                    }
                }
            }                                  
            catch (Exception ex)
            {
                _logger.Error("Error occured when getting public key : " + ex);
            }
        }

        /// <summary>
        /// Generates a new AES session key from the server public key and uses it for IPV call and stores it for session use.
        /// Generates a new AES session key from the server public key.
        /// </summary>
        /// <param name="key">
        /// The server public key for the clear call and generate the session with it.
        /// </param>
        public byte[] GenerateSession(string key)
        {
            // If GetPublicKey stored nothing, the key is empty here and null is returned.
            if (string.IsNullOrEmpty(key))
            {
                _logger.Error("Public Key is null or Empty");
                return default;
            }

            byte[] encryptedYWithHMac = null;

            try
            {
                // The first two ';'-separated parts are passed as modulus and exponent, and any
                // later parts are ignored. For example, "abc;def;x" uses "abc" and "def".
                string[] parts = key.Split(';');
                if (parts.Length < 2)
                {
                    _logger.Error("Invalid public key format. Expected format: 'modulus;exponent'");
                    return default;
                }
                using (var aes = Aes.Create())
                {
                    // The size is set before GenerateKey, so the generated key has 128 bits.
                    aes.KeySize = SessionKeySize;
                    aes.GenerateKey();  //Genrerate Aes shared Secret
                    encryptedYWithHMac = _cryptoService.EncryptSessionWithRSA(aes.Key, parts[0], parts[1]);
                    // The raw key is kept for later calls, and only its RSA-wrapped form is
                    // returned for sending. If the encryption call throws, SessionKey keeps its
                    // previous value and null is returned.
                    ErgSettingsProvider.SessionKey = aes.Key; //To use in future calls 
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error occured when generating session :" + ex);
            }

            return encryptedYWithHMac;
        }

        /// <summary>
        /// Makes an IPV4 call to the server and retrieves the session and token for authentication.
        /// </summary>
        /// <param name="session">The aes shared secret for the session object to send to the server.</param>
        /// <exception cref="Exception">Exception</exception>
        /// <returns>use for device authentication</returns>
        public string MakeIpvCall(byte[] session)
        {
            if (session == null)
            {
                _logger.Error("Session key is empty");
            }

            var ipAddress = _networkMonitorService.GetLocalIPv4Address().ToString();

            var serverRequestString = new StringBuilder(Ipv4CallRequestPartOne);
            serverRequestString.Append(IpAddressHeader).Append(ipAddress).Append(Ipv4CallDelimiter);
            serverRequestString.Append(SessionHeader);

            var request = Encoding.UTF8.GetBytes(serverRequestString.ToString());

            var sessionIpvRequest = new byte[request.Length + session.Length];
            Buffer.BlockCopy(request, 0, sessionIpvRequest, 0, request.Length);
            Buffer.BlockCopy(session, 0, sessionIpvRequest, request.Length, session.Length);

            try
            {
                var ipEndPoint = new IPEndPoint(ErgSettingsProvider.ErgHostIp, ErgSettingsProvider.ErgPort);

                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    socket.Connect(ipEndPoint);
                    socket.Send(sessionIpvRequest);  
                    var buffer = new byte[BufferSize];
                    int bytesRead;

                    // Each chunk is trimmed and split on the blank line. For example, "HTTP/1.1
                    // 200 - OK\r\n\r\nTOKEN" stores "TOKEN". A chunk that does not match logs the
                    // timeout message. The method returns whatever Token holds at the end, which
                    // can be a value stored by an earlier run.
                    while ((bytesRead = socket.Receive(buffer)) > 0)
                    {
                        var responseParts = Encoding.UTF8.GetString(buffer, 0, bytesRead).Trim()
                            .Split(new[] { ClearCallProxyResponse }, StringSplitOptions.None);

                        if (responseParts.Length > 1
                            && !string.IsNullOrEmpty(responseParts[0])
                            && responseParts[0].Contains(ProxyResponse)
                            && !string.IsNullOrEmpty(responseParts[1]))
                        {
                            ErgSettingsProvider.Token = responseParts[1]; //Save the Token for use 
                        }
                        else
                        {
                            _logger.Error("Proxy Connection Timed Out");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error occured when making Ipv4 call." + ex);
            }

            return ErgSettingsProvider.Token;
        }

        /// <summary>
        /// Sends the device authentication request to the server and verifies the response.
        /// </summary>
        /// <returns>boolean result</returns>
        public bool SendDeviceAuthRequest()
        {
            var jsonContent = CreateJsonContent();

            // The request text is encrypted with the token stored by MakeIpvCall before it is
            // sent.
            var encryptedDeviceAuthRequest = _cryptoService.ReadyForEncrypt(Encoding.UTF8.GetBytes(jsonContent), ErgSettingsProvider.Token, true);

            try
            {
                var ipEndPoint = new IPEndPoint(ErgSettingsProvider.ErgHostIp, ErgSettingsProvider.ErgPort);

                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    socket.Connect(ipEndPoint);
                    socket.Send(encryptedDeviceAuthRequest);  

                    var buffer = new byte[BufferSize];
                    int bytesRead;

                    // Each received chunk is decrypted on its own. The method returns true at the
                    // first chunk whose plain text holds the status text. It returns false if the
                    // server closes the connection first or any error is caught.
                    while ((bytesRead = socket.Receive(buffer)) > 0)
                    {
                        byte[] actualData = buffer.Take(bytesRead).ToArray();
                        var deviceAuthResponse = _cryptoService.ReadyForDecrypt(actualData);
                        if (Encoding.UTF8.GetString(deviceAuthResponse).Contains(ProxyResponse))
                        {
                            _logger.Info("Device validation success");
                            return true;
                        }

                        // The buffer is zeroed after each chunk that does not match.
                        Array.Clear(buffer, 0, buffer.Length);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error occured when verifying deviceID" + ex);
            }

            return default;
        }

        /// <summary>
        /// Method is used to create the device request text carrying the device id
        /// </summary>
        /// <returns>
        /// The device request text before encryption
        /// </returns>
        private string CreateJsonContent()
        {
            // Builds HTTP-style request text: the request line, then the deviceId,
            // X-Requested-With, Host, Connection and Accept-Encoding headers, then two more line
            // breaks after the last header.
            var serverRequestString = new StringBuilder(DeviceCallRequest);
            serverRequestString.Append(DeviceIdHeader).Append(ErgSettingsProvider.DeviceId).Append(ResponseDelimiter)
                .Append(XRequestedWithHeader).Append(": ").Append(XRequestedWithValue).Append(ResponseDelimiter)
                .Append(HostAndConnectionHeader).Append(KeepAliveHeader).Append(GzipAcceptHeader).Append(ResponseDelimiter)
                .Append(ResponseDelimiter);
            return serverRequestString.ToString();
        }

        /// <summary>
        /// A literal IP is returned without a DNS lookup. Otherwise the first IPv4 address from DNS
        /// is returned. Every failure is logged and ends in null, so callers must check for null.
        /// </summary>
        private IPAddress ResolveAddress(string gatewayHost)
        {
            if (string.IsNullOrWhiteSpace(gatewayHost))
            {
                _logger.Error("gatewayHost is null or empty");
                return null;
            }

            if (IPAddress.TryParse(gatewayHost, out var ip))
                return ip;

            try
            {
                // IPv6 results are skipped because the sockets in this class are created for IPv4
                // only.
                var resolved = Dns.GetHostAddresses(gatewayHost).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                if (resolved == null)
                    _logger.Error($"Failed to resolve hostname '{gatewayHost}'");
                else
                    _logger.Info($"Resolved '{gatewayHost}' to IP: {resolved}");
                return resolved;
            }
            catch (Exception ex)
            {
                _logger.Error($"Error resolving hostname '{gatewayHost}': {ex}");
            }

            return null;
        }
    }
}
