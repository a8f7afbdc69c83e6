/*
 * Keeps a persisted table of subscribers and turns JSON control messages from protocol adapters
 * into JSON replies, and forwards webhook notifications to the adapter instance that subscribed.
 * ProcessMessage is the entry point for control traffic: Subscribe and Unsubscribe edit the shared
 * Subscribers dictionary and then write it, encrypted, to Filename, which the private constructor
 * reads back through LoadStoredData. Certificate messages either save a received certificate or
 * arm a one-shot timer whose handler restarts the communication service with the new certificates
 * and records them in the app config. SetCommService must be called before notifications or
 * activations can use the service, and the static Health must be assigned before health or
 * certificate-list calls.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Timers;
using log4net;
using log4net.Config;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Protocols.Utilities.Messages;

namespace Dratavo.IoT.Protocols.Webhook.Receiver.Services;

/// <summary>
/// Handles the logic of control and event messages. 
/// </summary>
public class MessageHub : IMessageHub
{
    /// <summary>
    /// Success result of Subscribe and Unsubscribe; ProcessMessage compares against it to choose
    /// the "Success" or "Error" tag.
    /// </summary>
    public const string OK = "ok";
    /// <summary>
    /// Set only through SetCommService; NotifyAdapter and the activation handler use it without a
    /// null check.
    /// </summary>
    private ICommunicationService comm;

    /// <summary>
    /// The instance initializer runs before the constructor body, so the constructor loads from
    /// this default path.
    /// </summary>
    public string Filename { get; set; } = WhParameterInfo.PersistStore;

    /// <summary>
    /// Timer is used to introduce delay before certificate activation.
    /// </summary>
    public Timer CertActivationTimer = new Timer { AutoReset = false };
    /// <summary>
    /// Holds the handler attached by the last ActivateCert call so that the next call can detach it
    /// before attaching a new one.
    /// </summary>
    private ElapsedEventHandler certActivationHandler;
    /// <summary>
    /// Null members are left out of every reply and of the stored subscriber file.
    /// </summary>
    private JsonSerializerSettings JsonSerSettings { get; set; } =
        new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

    /// <summary>
    /// Keyed by subscriber id; the value records the adapter instance id and access token.
    /// LoadStoredData replaces the whole dictionary.
    /// </summary>
    private ConcurrentDictionary<string, SubscriberInfo> Subscribers { get; set; } = new ConcurrentDictionary<string, SubscriberInfo>();
    /// <summary>
    /// Private so that Instance is the only object; stored subscribers are restored as soon as it
    /// is created.
    /// </summary>
    private MessageHub()
    {
        LoadStoredData(Filename);
    }
    /// <summary>
    /// Health state of WebHook Receiver 
    /// </summary> 
    public static HealthCheckState Health { get; set; }
    /// <summary>
    /// Callback URL calculated based on paramters set in config file
    /// </summary>
    private static string CallbackUrl { get; set; }
    /// <summary>
    /// Cached serialized CallbackUrl control message, built on first request by GetCallbackUrlMsg.
    /// </summary>
    private static string CallbackUrlMsg { get; set; }
    /// <summary>
    /// Declared before Instance, so static initialization in textual order sets the logger before
    /// the constructor logs from LoadStoredData.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    public static MessageHub Instance { get; } = new MessageHub();

    /// <summary>
    /// Finds the local IPv4 address of the interface that routes to a public address, falling back
    /// to loopback if anything fails.
    /// </summary>
    public static string GetHostIpAddress()
    {
        string  result = "127.0.0.1";
        try
        {
            // Connecting a UDP socket sends no packets; it only makes the OS pick a route and bind
            // a local endpoint, which is then read.
            using var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);
            socket.Connect("8.8.8.8", 65530);
            if (socket.LocalEndPoint is IPEndPoint endPoint)
            {
                result = endPoint.Address.ToString();
            }
        }
        catch (Exception)
        {
        }

        return result;
    }

    /// <summary>
    /// Adds a subscriber or overwrites an existing entry with the same id; it returns OK or an
    /// error text, never throws for bad input.
    /// </summary>
    public string Subscribe(string subscriberId, SubscriberInfo subscriberInfo)
    {
        if (string.IsNullOrEmpty(subscriberId))
        {
            return "value of subscriberId can't be null or empty";
        }

        if (subscriberInfo == null)
        {
            return "subscriberInfo can't be null";
        }

        Subscribers[subscriberId] = subscriberInfo;
        return OK;
    }

    /// <summary>
    /// Returns null both for an empty id and for an unknown subscriber, so callers cannot tell the
    /// two cases apart.
    /// </summary>
    public string GetAccessToken(string subscriberId)
    {
        if (string.IsNullOrEmpty(subscriberId))
        {
            Log.Debug(subscriberId + " is null or empty");
            return null;
        }

        if (!Subscribers.TryGetValue(subscriberId, out var subscriber))
        {
            return null;
        }

        return subscriber.AccessToken;
    }

    /// <summary>
    /// Always returns a serialized AdapterMessage, except for messages containing
    /// "apiInstanceInfo", which get null (no reply). Parse failures, a null json or a null
    /// deserialized message are caught by the outer handler and become an "Error" reply carrying
    /// the exception text.
    /// </summary>
    public string ProcessMessage(string json, string clientId)
    {
        Log.Info($"Processing message from connection {clientId}");
        AdapterMessage responseMsg;
        try
        {
            // Plain substring test on the raw text, so the word anywhere in the payload, even
            // inside a value, suppresses the reply.
            if (json.Contains("apiInstanceInfo"))
            {
                return null;
            }

            AdapterMessage receivedMsg = JsonConvert.DeserializeObject<AdapterMessage>(json);
            switch (receivedMsg.MessageId)
            {
                case "Subscribe":
                {
                    // The "$.." paths search at any depth, so the fields are found however deeply
                    // Data nests them; a missing field gives null.
                    var subscriberId = receivedMsg.Data?.SelectToken("$..subscriber_id")?.ToString();
                    var accessToken = receivedMsg.Data?.SelectToken("$..access_token")?.ToString();
                    var proAdapteInstanceId = receivedMsg.Data?.SelectToken("$..pa_instance_id")?.ToString();

                    string result = Subscribe(subscriberId, new SubscriberInfo(proAdapteInstanceId, accessToken));
                    string tag = result != OK ? "Error" : "Success";

                    responseMsg = AdapterMessage.CreateControlMsg(tag, null, result);
                    // Written even when Subscribe returned an error, so the file always mirrors
                    // the in-memory table.
                    StoreSubscribers();
                    break;
                }
                case "Unsubscribe":
                {
                    var subscriberId = receivedMsg.Data?.SelectToken("$..subscriber_id")?.ToString();
                    var result = Unsubscribe(subscriberId);
                    string tag = result != OK ? "Error" : "Success";

                    responseMsg = AdapterMessage.CreateControlMsg(tag, null, result);
                    StoreSubscribers();
                    break;
                }
                // The reply carries the received certificate data back with a Status of Deployed
                // or DeployFailed; an exception reply echoes the original Data instead.
                case "DeployCertificate":
                {
                    try
                    {
                        bool result = false;
                        string codeComponent = ComponentType.WebHook.ToString();

                        var receivedCert = receivedMsg.Data.ToObject<WhrCertificateData>();
                        // Starts as failed and is switched to Deployed only when one of the
                        // protocol branches sets result.
                        receivedCert.Status = CertActionStatus.DeployFailed;
                        var msg = $"WHR certificate {receivedCert.CertInfo.Thumbprint} deployment failed";
                        // The thumbprint becomes part of file names below, so values such as
                        // "a/b", "..", or empty are refused before any file is touched.
                        if (!IsPlainFileName(receivedCert.CertInfo.Thumbprint))
                        {
                            msg = $"Invalid thumbprint for cert {receivedCert.CertInfo.Thumbprint}, ignored";
                        }
                        //To maintain backward compatibility
                        else if (receivedCert.CertInfo.Protocol == 
                            Protocol.ClearText || receivedCert.CertInfo.Protocol == Protocol.InvalidProtocol)
                        {
                            // Clear-text and unset protocols both go through the certificate store
                            // keyed by thumbprint, which is the format ActivateCert loads from
                            // later.
                            var certStore = new CertificateStore(codeComponent,
                                receivedCert.CertInfo.Thumbprint);
                            certStore.Save(receivedCert.CertInfo);
                            result = true;
                        }
                        else if (receivedCert.CertInfo.Protocol == Protocol.OpenSsl)
                        {
                            // The OpenSsl branch decodes the base64 content and writes a .pfx and
                            // a .dat file named after the thumbprint; .Result blocks this call
                            // until the copy finishes.
                            var certStream = new MemoryStream(receivedCert.CertInfo.Certificate.ContentFromBase64ToBytes());

                            result = new CertificateUtilities()
                                .TryCopyCertificateByteDataToFile(
                                    Paths.GetCertificateDirectoryPath(codeComponent),
                                    Paths.GetCertificateFilePath(codeComponent,
                                        $"{receivedCert.CertInfo.Thumbprint}.pfx"),
                                    Paths.GetCertificateFilePath(codeComponent,
                                        $"{receivedCert.CertInfo.Thumbprint}.dat"),
                                    certStream,
                                    receivedCert.CertInfo.Password).Result;
                        }
                        else
                        {
                            msg =
                                $"Unknown protocol for cert {receivedCert.CertInfo.Thumbprint}, ignored";
                            Log.Error(msg);
                        }

                        if (result)
                        {
                            msg = $"WHR Certificate {receivedCert.CertInfo.Thumbprint} deployed.";
                            Log.Info(msg);
                            receivedCert.Status = CertActionStatus.Deployed;
                        }
                        else
                        {
                            Log.Error(msg);
                        }
                        
                        responseMsg = AdapterMessage.CreateControlMsg("DeployCertificate",
                            JObject.FromObject(receivedCert), msg);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                        responseMsg = AdapterMessage.CreateControlMsg("DeployCertificate", receivedMsg.Data, e.Message);
                    }

                    break;
                }
                case "ActivateCertificate":

                    // ActivateCert only schedules the switch; the reply is sent before the new
                    // certificates take effect.
                    var activationData = receivedMsg.Data.ToObject<WhrCertificateActivationData>();
                    responseMsg = ActivateCert(activationData);

                    break;
                
                // A cancel succeeds only while an activation timer is still pending; after it
                // fires or if none was armed, the reply says the cancel failed with Status None.
                case "CancelCertificateActivation":

                    var activationCancelData = receivedMsg.Data.ToObject<WhrCertificateActivationData>();

                    if (CertActivationTimer.Enabled)
                    {
                        CertActivationTimer.Stop();
                        var msg = $"Certificate {activationCancelData.CertInfo.Thumbprint} activation canceled.";
                        
                        Log.Info(msg);
                        activationCancelData.Status = CertActionStatus.Canceled;
                        
                        responseMsg = AdapterMessage.CreateControlMsg("CancelCertificateActivation",
                            JObject.FromObject(activationCancelData), msg);
                    }
                    else
                    {
                        activationCancelData.Status = CertActionStatus.None;
                        
                        responseMsg = AdapterMessage.CreateControlMsg("CancelCertificateActivation",
                            JObject.FromObject(activationCancelData), "Failed to cancel the activation.");
                    }
                    break;

                default:
                {
                    responseMsg = AdapterMessage.CreateControlMsg("Error", null, $"Unknown message {receivedMsg.MessageId}");
                    break;
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e);
            responseMsg = AdapterMessage.CreateControlMsg("Error", null, e.Message);
        }
        Log.Info(String.Format("Create response message {0}", responseMsg));
        return JsonConvert.SerializeObject(responseMsg, Formatting.None, JsonSerSettings);
    }

    /// <summary>
    /// Checks both thumbprints, loads the leaf and root certificates from the store, and arms
    /// CertActivationTimer. Every path, including exceptions, returns an ActivateCertificate reply
    /// with Status ActivationFailed unless the timer was armed.
    /// </summary>
    private AdapterMessage ActivateCert(WhrCertificateActivationData activationData)
    {
        try
        {
            // Set first so that every early return and the catch report a failure without setting
            // it again.
            activationData.Status = CertActionStatus.ActivationFailed;

            if (!IsPlainFileName(activationData.CertInfo.Thumbprint))
            {
                return AdapterMessage.CreateControlMsg("ActivateCertificate", JObject.FromObject(activationData),
                    "Cert " + activationData.CertInfo.Thumbprint + " is not found.");
            }

            if (!IsPlainFileName(activationData.CertInfo.RootCertificateThumbprint))
            {
                return AdapterMessage.CreateControlMsg("ActivateCertificate", JObject.FromObject(activationData),
                    "Root cert " + activationData.CertInfo.RootCertificateThumbprint + " is not found.");
            }
            
            var storedCert = new CertificateStore(ComponentType.WebHook.ToString(), activationData.CertInfo.Thumbprint)
                .Load();
            var storedRootCert = new CertificateStore(ComponentType.WebHook.ToString(),
                activationData.CertInfo.RootCertificateThumbprint).Load();
            
            // Exportable is needed because the timer handler later exports this certificate with
            // its private key to a .pfx file.
            X509Certificate2 cert = new X509Certificate2(storedCert.Certificate.ContentFromBase64ToBytes(), storedCert.Password, X509KeyStorageFlags.Exportable);

            //Read cert info and ensure it's the one we received
            if (cert.Thumbprint != activationData.CertInfo.Thumbprint)
            {
                return AdapterMessage.CreateControlMsg("ActivateCertificate", JObject.FromObject(activationData),
                    "Cert " + activationData.CertInfo.Thumbprint + " is not found.");
            }

            X509Certificate2 rootCert = new X509Certificate2(storedRootCert.Certificate.ContentFromBase64ToBytes(), storedRootCert.Password, X509KeyStorageFlags.Exportable);

            //Read cert info and ensure it's the one we received
            if (storedRootCert.Thumbprint != activationData.CertInfo.RootCertificateThumbprint)
            {
                return AdapterMessage.CreateControlMsg("ActivateCertificate", JObject.FromObject(activationData),
                    "Root cert " + activationData.CertInfo.RootCertificateThumbprint + " is not found.");
            }

            // System.Timers.Timer rejects intervals of zero or less with an exception, which the
            // catch below turns into a failure reply; 5000 would fire once after five seconds
            // since AutoReset is false.
            CertActivationTimer.Interval = activationData.CertInfo.TimeoutInMs;
            // Detaching the previous handler keeps repeated activations from stacking several
            // handlers that would each restart the server.
            CertActivationTimer.Elapsed -= certActivationHandler;
            // The lambda captures this call's certificates and passwords, so a later ActivateCert
            // replaces which certificates the timer will apply.
            certActivationHandler =
                (sender, e) => CertActivationElapsedMethod(sender, e, cert, storedCert.Password, rootCert, storedRootCert.Password);
            CertActivationTimer.Elapsed += certActivationHandler;
            CertActivationTimer.Start();
            
            var msg = string.Format("Certificate {0} ready to activate in {1} ms.",
                activationData.CertInfo.Thumbprint,
                activationData.CertInfo.TimeoutInMs);

            Log.Info(msg);

            // Activated here means scheduled; the real switch happens in
            // CertActivationElapsedMethod, whose failures are only logged.
            activationData.Status = CertActionStatus.Activated;
            
            return AdapterMessage.CreateControlMsg("ActivateCertificate", JObject.FromObject(activationData), msg);
        }
        catch (Exception e)
        {
            return AdapterMessage.CreateControlMsg("ActivateCertificate", JObject.FromObject(activationData),
                "Cert " + activationData.CertInfo.Thumbprint + " failed to activate, " + e.Message);
        }
    }

    /// <summary>
    /// True only for non-empty names with no invalid file-name characters (which include directory
    /// separators) that are not "." or "..", so the name cannot leave the certificate directory.
    /// </summary>
    private static bool IsPlainFileName(string name)
    {
        return !string.IsNullOrEmpty(name)
               && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
               && name != "."
               && name != "..";
    }

    /// <summary>
    /// Runs on a timer thread when an activation fires, with no reply to the sender. It disposes
    /// the current service, restarts it on the port the service reports with the new certificates,
    /// then writes both certificates as .pfx files and stores their paths and encrypted passwords
    /// in the app config. Any exception stops the remaining steps and is only logged.
    /// </summary>
    public void CertActivationElapsedMethod(object sender, object o, X509Certificate2 cert,
        string certPassw, X509Certificate2 rootCert, string rootCertPassw)
    {
        try
        {
            (sender as Timer)?.Stop();
            // The server is disposed before restarting so the same port can be bound again;
            // GetServerPort is read afterwards from the same service object.
            comm.Dispose();
            
            comm.StartServer(cert, rootCert, comm.GetServerPort());
            
            System.IO.File.WriteAllBytes(
                Paths.GetCertificateFilePath(
                    ComponentType.WebHook.ToString(), cert.Thumbprint + ".pfx"), cert.Export(X509ContentType.Pfx, certPassw));
            System.IO.File.WriteAllBytes(
                Paths.GetCertificateFilePath(
                    ComponentType.WebHook.ToString(), rootCert.Thumbprint + ".pfx"), rootCert.Export(X509ContentType.Pfx, rootCertPassw));
            
            Log.Debug("Success storing certs " + cert.Thumbprint + " and " + rootCert.Thumbprint);
            //Update app config file
            var customKeyValuePairList = new Dictionary<string, string>
            {
                { "WhrCertificateFile", 
                    Paths.GetCertificateFilePath(ComponentType.WebHook.ToString(), cert.Thumbprint) + ".pfx"},
                { "RootCertificateFile",
                    Paths.GetCertificateFilePath(ComponentType.WebHook.ToString(), rootCert.Thumbprint) + ".pfx"},
                { "certPasswordSecured", Encryption.Encrypt(certPassw)},
                { "caCertPasswordSecured", Encryption.Encrypt(rootCertPassw)}
            };

            AppSettingsUtilities.TryUpdateCustomAppConfigData(
                ComponentType.WebHook.ToString(), customKeyValuePairList);

        }
        catch (Exception ex)
        {
            Log.Error($"Certificate activation failed {ex}");
        }
    }

    public void SetCommService(ICommunicationService service)
    {
        this.comm = service;
    }

    /// <summary>
    /// Returns "Not found" for an id that is not subscribed; the caller still persists the table
    /// afterwards.
    /// </summary>
    public string Unsubscribe(string subscriberId)
    {
        if (string.IsNullOrEmpty(subscriberId))
        {
            return "value of subscriberId can't be null or empty";
        }
        if (!Subscribers.TryRemove(subscriberId, out var _))
        {
            return "Not found";
        }
        return OK;
    }

    /// <summary>
    /// Maps outcomes to HTTP codes: 400 for a null message or missing subscriber or event id, 200
    /// when the adapter send succeeds, 503 when it fails, and 500 for an unknown subscriber or any
    /// exception (for example when no comm service was set).
    /// </summary>
    public HttpStatusCode NotifyAdapter(NotificationMsg message)
    {
        Log.Debug("Received notification message " + message?.EventUuid);
        try
        {
            if (string.IsNullOrEmpty(message?.SubscriberId) || string.IsNullOrEmpty(message.EventId)) 
            {
                Log.Error("Invalid Msg with null or empty EventId SubscriberId");
                return HttpStatusCode.BadRequest;
            }

            Log.Info("Received notification message " + message.EventId + " for " +
                              message.SubscriberId);
            if (Subscribers.TryGetValue(message.SubscriberId, out var subscriber))
            {
                var responseMsg = AdapterMessage.CreateNotificationMsg(JToken.FromObject(message));
                // The notification goes to the adapter instance recorded for this subscriber, not
                // to the subscriber id itself.
                if (comm.TrySendMessage(JsonConvert.SerializeObject(responseMsg, Newtonsoft.Json.Formatting.None, JsonSerSettings),
                        subscriber.ProtocolAdapterInstanceId))
                {
                    return HttpStatusCode.OK;
                }
                else
                {
                    return HttpStatusCode.ServiceUnavailable;
                }
            }

            Log.Error("can't find a subscriber for message " + message.EventUuid);
            return HttpStatusCode.InternalServerError;
        }
        catch (Exception e)
        {
            Log.Error("Can't process notification message " + message.EventUuid + "; " + e.Message);
            return HttpStatusCode.InternalServerError;
        }
    }

    /// <summary>
    /// Once built, the same cached message is returned whatever paInstanceId is passed later.
    /// </summary>
    public string GetCallbackUrlMsg(string paInstanceId)
    {
        if (string.IsNullOrEmpty(CallbackUrlMsg))
        {
            CallbackUrlMsg = JsonConvert.SerializeObject(
                AdapterMessage.CreateControlMsg("CallbackUrl", GetCallbackUrlToken(paInstanceId), null), Formatting.None, JsonSerSettings);
        }

        return CallbackUrlMsg;
    }

    /// <summary>
    /// Refreshes the timestamp, replaces every OpenSsl entry in Health.CertificateList with the
    /// certificates currently bound to the callback port, and returns Health as JSON.
    /// </summary>
    public string GetHealthState()
    {
        
        Health.Timestamp = DateTime.UtcNow;
        var hostPort = WhParameterInfo.CallbackUrl.Split(':');
        if (!int.TryParse(hostPort[2].Substring(0, hostPort[2].Length -1), out var port))
        {
            Log.Error("Invalid Port Configuration: " + hostPort[2].Substring(0, hostPort[2].Length - 1));
        }

        var listOfCertThumbprintData = HttpCertificateBindingUtilities.RetrieveHttpBinding(port.ToString());

        var protocolCertList = Health.CertificateList.Where(x => x.Protocol == Protocol.OpenSsl).ToList();

        if (protocolCertList.Any())
        {
            // Only OpenSsl entries are removed, so certificates added through AddCertificateObject
            // with other protocols remain.
            Health.CertificateList = Health.CertificateList.Except(protocolCertList).ToList();
        }

        foreach (var certificate in listOfCertThumbprintData)
        {
            Health.CertificateList.Add(new CertificateData(certificate.Thumbprint, ComponentType.PlcService,
                certificate.NotAfter, CertificateType.Server, Protocol.OpenSsl, ComponentType.WebHook, port));
        }

        return JsonConvert.SerializeObject(Health);
    }

    /// <summary>
    /// Wraps the callback URL as {"callback_url": url} for the CallbackUrl control message.
    /// </summary>
    public JObject GetCallbackUrlToken(string instanceId)
    {
        var callback = GetCallbackUrl(instanceId);
        JObject status = new JObject();
        JProperty prop = new JProperty("callback_url", callback);
        status.Add(prop);
        return status;
    }

    /// <summary>
    /// Computed once and cached in a static, so later calls ignore paInstanceId and any config
    /// change.
    /// </summary>
    public string GetCallbackUrl(string paInstanceId)
    {
        if (!string.IsNullOrEmpty(CallbackUrl))
        {
            return CallbackUrl;
        }

        var sb = new StringBuilder(WhParameterInfo.CallbackUrl);
        if (WhParameterInfo.CallbackUrl.Contains("+"))
        {
            var ip = GetHostIpAddress();
            sb.Replace("+", ip);
        }

        sb.Append("api/v1/");
        sb.Append("notifications");

        CallbackUrl = sb.ToString();
        return CallbackUrl;
    }

    /// <summary>
    /// Returns true only when the file exists, decrypts, and holds at least one subscriber. An
    /// empty or unparsable file is deleted so it is not read again; a file that fails decryption is
    /// left in place.
    /// </summary>
    public bool LoadStoredData(string filename = null)
    {
        var result = false;
        if (string.IsNullOrEmpty(filename))
        {
            filename = Filename;
        }

        Log.Info($"Looking for data at {filename}");
        if (!File.Exists(filename))
        {
            Log.Warn($"{filename} not found");
            return result;
        }

        Log.Info($"Data file {filename} found");
        var decrypted = Encryption.DecryptForUser(File.ReadAllText(filename));
        if (decrypted == null)
        {
            Log.Error("Data file decryption failed");
            return result;
        }

        Log.Debug("Data file decrypted ok.");
        try
        {
            var newSubscribers = JsonConvert.DeserializeObject<ConcurrentDictionary<string, SubscriberInfo>>(decrypted);
            // Replaces the dictionary wholesale instead of merging, so any subscribers added
            // before this call are discarded.
            Subscribers = newSubscribers;
            if (!Subscribers.Any())
            {
                Log.Warn($"No data loaded from {filename}. Deleting file...");
                File.Delete(filename);
                return result;
            }

            Log.Info("Webhook receiver initialization from stored file complete");
            result = true;
        }
        catch (Exception e)
        {
            Log.Warn($"Exception {e.Message}. \n No data loaded from {filename}. Deleting file...");
            File.Delete(filename);
        }

        return result;
    }

    /// <summary>
    /// Writes the whole table, encrypted for the current user, over the target file; a relative
    /// name resolves against the current directory, which is why that directory is logged.
    /// </summary>
    public bool StoreSubscribers(string filename = null)
    {
        var result = false;
        if (string.IsNullOrEmpty(filename))
        {
            filename = Filename;
        }

        try
        {
            var json = JsonConvert.SerializeObject(Subscribers, Formatting.None, JsonSerSettings);
            var dirPath = Directory.GetCurrentDirectory();
            Log.Debug($"Strore credentials in {filename} at {dirPath}");
            File.WriteAllText(filename, Encryption.EncryptForUser(json));
            result = true;
        }
        catch (Exception e)
        {
            Log.Error($"Can't store settings into the file {filename}. Exception {e.Message}");
        }

        return result;
    }

    /// <summary>
    /// Creates the list on first use; requires Health itself to be set.
    /// </summary>
    public void AddCertificateObject(CertificateData certificateData)
    {
        if (Health.CertificateList == null)
        {
            Health.CertificateList = new List<CertificateData>();
        }

        Health.CertificateList.Add(certificateData);
    }

    /// <summary>
    /// Does nothing when no list exists yet.
    /// </summary>
    public void ClearCertificatesList()
    {
        Health.CertificateList?.Clear();
    }
}

/// <summary>
/// Data type to specify communication WebSocket configuration. 
/// </summary>
/// <param name="serverPort">Port number</param>
/// <param name="certificatePath">Path to certificate file</param>
/// <param name="rootCertificatePath">Path to root certificate file</param>
/// <param name="certificatePassword">Certificate password</param>
/// <param name="certificatePasswordCa">Root certificate password</param>
public class WsCommConfig
{
    /// <summary>
    /// Immutable holder for the WebSocket server settings: port, certificate and root certificate
    /// paths and their passwords, all fixed at construction.
    /// </summary>
    public WsCommConfig(int serverPort, string certificatePath, string rootCertificatePath, string certificatePassword,
        string certificatePasswordCa)
    {
        this.ServerPort = serverPort;
        this.CertificatePath = certificatePath;
        this.RootCertificatePath = rootCertificatePath;
        this.CertificatePassword = certificatePassword;
        this.CertificatePasswordCa = certificatePasswordCa;
    }

    public int ServerPort { get; }

    public string CertificatePath { get; }

    public string RootCertificatePath { get; }

    public string CertificatePassword { get; }

    public string CertificatePasswordCa { get; }
}
