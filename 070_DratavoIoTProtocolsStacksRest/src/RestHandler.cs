using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Timers;
using log4net;
using Newtonsoft.Json.Linq;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Protocols.Stacks.Rest.Webhook;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Timer = System.Timers.Timer;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
   /// <summary>
   /// Only "AccessToken" and "CallbackUrl" are recognised, and the match is case-sensitive. Any
   /// other name gives null from GetJsonToken and false from SetToken.
   /// </summary>
   public class ServiceMessageParserDataObject : IParserDataObject
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Newtonsoft.Json.JsonProperty("AccessToken")]
        public string AccessToken { get; set; }

        [Newtonsoft.Json.JsonProperty("CallbackUrl")]
        public string CallbackUrl { get; set; }

        public JToken GetJsonToken(string name)
        {
            JToken retJToken = null;
            switch (name)
            {
                case "CallbackUrl":
                    retJToken = CallbackUrl;
                    break;
                case "AccessToken":
                    retJToken = AccessToken;
                    break;
            }

            return retJToken;
        }

        public string GetXmlToken(string name)
        {
            // XML lookup is never supported and always throws.
            throw new System.NotSupportedException();
        }

        public bool SetToken(string name, string value)
        {
            switch (name)
            {
                case "AccessToken":
                    AccessToken = value;
                    break;
                case "CallbackUrl":
                    CallbackUrl = value;
                    break;
                default:
                    Log.Debug("Unknown assigment " + value + " in " +  name);
                    return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Base for the connect handlers. SetMsgHandler and SetWHConnectionHandler must be called
    /// before Start, because ProcessMessage sends replies through TEConnectionHandler and
    /// TryReloadConnection calls WhrHandler.
    /// </summary>
    public abstract class RestHandler : IHandler
    {
        public const string FOSCAM = "4E5C3843-72BA-40E9-916F-6B6211C15395";
        public const string HUE = "10C024BF-C6CC-45B0-9F6F-0AF9C22AE1B7";
        public const string HOMECOMFORT = "8609D5AD-FFA1-4A4D-A5B9-B4130D2EC112";
        public const string RING = "44F606EA-DC0A-4105-BED4-02BBE5EA07B0";
        public const string SATO = "E8275217-F953-4635-87CB-6C941BB220AE";
        public const string MOBICONTROL = "5F0A8F73-D537-4924-AE88-BE23C6E274D7";
        public const string WINK = "6E48DFF9-C2CA-489E-A7E2-C3E689AA63A1";
        public const string HELLA = "6E11604A-3409-475F-A5CC-6C9606EC1AD5";
        public const string BROTHER_DEV_CONDUCTOR = "50A04BA4-CC15-4085-97FB-06B30B2159A1";
        public const string EPSON_PIC = "5FB6B63F-5B77-4027-A09D-632ED4215145";
        public const string HONEYWELL = "604D24C1-3C15-4B85-9081-CC2999191FFB";
        public const string MONNIT = "C6B253A0-70BC-426E-BC8A-98B8D88C7429";
        protected const string StateObjectName = "PSPObject";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        internal IHandler TEConnectionHandler { get; set; }
        internal WebhookReceiverHandler WhrHandler { get; set; }

        internal System.Net.Http.HttpClient Client { get; set; }

        public StateObject AdapterState { get; set; } = StateObject.Instance;
        /// <summary>
        /// AutoReset false makes the timer fire once for each Start.
        /// </summary>
        public Timer MsCertActivationTimer = new Timer { AutoReset = false };

        internal WhrHealthCheck WhrHealthCheck = new WhrHealthCheck();
        public void SetMsgHandler(IHandler handler)
        {
            TEConnectionHandler = handler;
        }

        public void SetWHConnectionHandler(WebhookReceiverHandler handler)
        {
            WhrHandler = handler;
        }

        public void CertActivationElapsedMethod(object sender, object o, X509Certificate2 cert,
            string certPassw, X509Certificate2 rootCert, string rootCertPassw, ComponentType resourceComponentConnectedTo)
        {
            try
            {
                (sender as Timer)?.Stop();

                // Errors are logged and not rethrown, so a failed activation does not escape the
                // timer callback.
                TryReloadConnection(cert, certPassw, rootCert, rootCertPassw, resourceComponentConnectedTo);
            }
            catch (Exception e)
            {
                Log.Error($"Certificate activation failed {e}");
            }
        }

        /// <summary>
        /// A new connection is opened only when the target is TenantEmulator and the thumbprint
        /// differs from the current client certificate. In every other case only the certificates
        /// and config are stored. Returns false if the current connection is not a WSConnection or
        /// if anything throws.
        /// </summary>
        internal bool TryReloadConnection(X509Certificate2 clientCert, string clientCertPassw, X509Certificate2 rootCert, string rootCertPassw, ComponentType resourceComponentConnectedTo)
        {
            StateObject stateObject = StateObject.Instance;
            try
            {
                var teConnection = TEConnectionHandler as WSConnection;
                if (teConnection == null)
                {
                    Log.Debug("MS wss connection is not available");
                    return false;
                }

                if (resourceComponentConnectedTo == ComponentType.TenantEmulator)
                {
                    if (teConnection.clientCert.Thumbprint == clientCert.Thumbprint)
                    {
                        Log.Debug($"MS client certificate {clientCert.Thumbprint} already in use, will not reload");
                    }
                    else
                    {
                        Log.Info($"Try Open new connection to MS {teConnection?.serverAddr}:{teConnection.serverPort}");

                        // The old connection is closed first. Its address, port, paType and
                        // component id are then copied into the replacement.
                        teConnection.Close();

                        teConnection = new WSConnection(
                            teConnection.serverAddr,
                            teConnection.serverPort,
                            teConnection.paType,
                            rootCert,
                            clientCert,
                            teConnection.componentId,
                            ComponentType.TenantEmulator,
                            ComponentType.RestApiPa,
                            stateObject);

                        teConnection.SetMsgHandler(this);
                        teConnection.Init();
                        teConnection.Start();

                        // The replacement goes into both this handler and the webhook receiver, so
                        // replies from either one use the new connection.
                        TEConnectionHandler = teConnection;
                        WhrHandler.SetMsgHandler(teConnection);
                    }
                }

                Log.Info("New connection established.");

                return StoreCertDataAndConfig(
                    clientCert,
                    clientCertPassw,
                    rootCert,
                    rootCertPassw,
                    resourceComponentConnectedTo);
            }
            catch (Exception e)
            {
                Log.Error($"Failed to activate new cert {clientCert.Thumbprint}:" + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Writes both certificates as PFX files named by thumbprint, then stores their paths and
        /// encrypted passwords in the app config. TenantEmulator uses the "cert"/"cacert" keys and
        /// every other target uses the "wh"-prefixed keys. Returns false on any exception, but
        /// files already written stay on disk.
        /// </summary>
        internal bool StoreCertDataAndConfig(X509Certificate2 clientCert, string clientCertPassw, X509Certificate2 rootCert,
            string rootCertPassw, ComponentType resourceComponentConnectedTo)
        {
            try
            {
                Log.Debug("Store certs and config.");
                File.WriteAllBytes(LocalSettings.Paths.GetCertificateFilePath(ComponentType.RestApiPa.ToString(), clientCert.Thumbprint + ".pfx"),
                    clientCert.Export(X509ContentType.Pfx, clientCertPassw));
                File.WriteAllBytes(LocalSettings.Paths.GetCertificateFilePath(ComponentType.RestApiPa.ToString(), rootCert.Thumbprint + ".pfx"),
                        rootCert.Export(X509ContentType.Pfx, rootCertPassw));

                Log.Debug($"Success storing certs {clientCert.Thumbprint} and {rootCert.Thumbprint}");

                System.Collections.Generic.Dictionary<string, string> data;
                if (resourceComponentConnectedTo == ComponentType.TenantEmulator)
                {
                    data = new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "cert", LocalSettings.Paths.GetCertificateFilePath(ComponentType.RestApiPa.ToString(), clientCert?.Thumbprint ) + ".pfx"},
                        { "cacert", LocalSettings.Paths.GetCertificateFilePath(ComponentType.RestApiPa.ToString(), rootCert?.Thumbprint) + ".pfx" },
                        { "certPasswordSecured", Encryption.Encrypt(clientCertPassw) },
                        { "caCertPasswordSecured", Encryption.Encrypt(rootCertPassw) }
                    };
                }
                else
                {
                    data = new System.Collections.Generic.Dictionary<string, string>
                    {
                        { "whcert", LocalSettings.Paths.GetCertificateFilePath(ComponentType.RestApiPa.ToString(), clientCert?.Thumbprint ) + ".pfx"},
                        { "whcacert", LocalSettings.Paths.GetCertificateFilePath(ComponentType.RestApiPa.ToString(), rootCert?.Thumbprint) + ".pfx" },
                        { "whrCertPasswordSecured", Encryption.Encrypt(clientCertPassw) },
                        { "whrCaCertPasswordSecured", Encryption.Encrypt(rootCertPassw) }
                    };
                }

                return AppSettingsUtilities.TryUpdateCustomAppConfigData(ComponentType.RestApiPa.ToString(), data);
            }
            catch (Exception e)
            {
                Log.Error("Activation of cert " + clientCert?.Thumbprint + " failed", e);
            }

            return false;
        }

        public void Close()
        {
            Log.Debug("Dispose");
            Client?.Dispose();
            WhrHealthCheck.Close();
            MsCertActivationTimer.Dispose();
        }

        public abstract void Start();
        public abstract void Init();
        protected abstract void LoadStoredData();
        protected abstract Task<Input> ProcessConnectMessages(Input msg);
        protected abstract Input Error(string msg);
        protected abstract Input Success(string msg);

        public virtual Input GetStateMessage()
        {
            var state = AdapterState;
            // Uptime is recomputed on every call as seconds since StartupTime, so a handler
            // started 90.5 s ago reports 90.5. Null properties are left out of the resource.
            AdapterState.Uptime = DateTimeOffset.UtcNow.Subtract(AdapterState.StartupTime).TotalSeconds;
            Input msg = new Input(StateObjectName);
            msg.SetResource(JObject.FromObject(state, new Newtonsoft.Json.JsonSerializer
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore
            }));
            return msg;
        }

        /// <summary>
        /// Any exception from deserialising or processing becomes an Error reply carrying the
        /// exception message. If deserialisation failed, incomingMsg is null and the reply has no
        /// correlation fields. If processing returns null, nothing is sent.
        /// </summary>
        public async Task ProcessMessage(string json)
        {

            Input replyMsg = null;
            Input incomingMsg = null;

            ExceptionDispatchInfo capturedException = null;
            try
            {
                incomingMsg = Input.Deserialize(json);

                Log.Debug($"Processing message {incomingMsg}");

                //process incoming message..

                replyMsg = await ProcessConnectMessages(incomingMsg).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error($"Command failed with exception", e);

                // A TaskCanceledException only adds a log line. It still produces the same Error
                // reply as any other exception.
                if (e is TaskCanceledException taskEx)
                {
                    if (taskEx.CancellationToken.IsCancellationRequested)
                    {
                        Log.Error("TaskCanceledException on requested cancellation.");
                    }
                }
                capturedException = ExceptionDispatchInfo.Capture(e);
            }

            if (capturedException != null)
            {
                replyMsg = Error(capturedException.SourceException.Message);
            }

            if (replyMsg != null)
            {
                if (incomingMsg != null)
                {
                    replyMsg.DeviceId = incomingMsg.DeviceId;
                    replyMsg.TransactionId = incomingMsg.TransactionId;
                    replyMsg.ApiId = incomingMsg.ApiId;
                    // ApiInstanceId is copied only when it is non-empty, otherwise the reply keeps
                    // its own value.
                    if (!string.IsNullOrEmpty(incomingMsg.ApiInstanceId))
                        replyMsg.ApiInstanceId = incomingMsg.ApiInstanceId;
                    replyMsg.DeviceType = incomingMsg.DeviceType;
                }

                string replyJson = replyMsg.Serialize();
                // Reads TEConnectionHandler at send time, so replies follow a connection that
                // TryReloadConnection has swapped in.
                await TEConnectionHandler.ProcessMessage(replyJson).ConfigureAwait(false);
            }
            else
            {
                Log.Debug($"No immidiate response for the message {json}");
            }
        }
    }
}
