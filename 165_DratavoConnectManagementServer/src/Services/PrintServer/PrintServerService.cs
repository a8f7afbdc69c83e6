/*
 * Runs a certificate-secured connection server for a print server client, answers its hello with a
 * list of cluster components, and passes its query messages to a request handler whose streamed
 * results go back as responses. Initialize must run before anything else. It fetches the CA and
 * server certificates, builds the server, registers the message types and processors, and then
 * starts listening. Every reply goes to one fixed client id, which the hello processor binds to
 * the sender's connection. Dispose stops the server, unsubscribes from disconnect events and
 * releases the server.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using CommCommon;
using CommCommon.Messages.PStoMS;
using Serilog;
using Dratavo.Comm.Protocol;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.ManagementServer.Services.Certificate;
using Dratavo.Connect.ManagementServer.Services.ClusterOrchestration;
using Dratavo.PrintServer.Common.Definitions.Payload;

namespace Dratavo.Connect.ManagementServer.Services.PrintServer;

public class PrintServerService : IPrintServerService
{
  private static readonly ILogger Log = Serilog.Log.ForContext(MethodBase.GetCurrentMethod().DeclaringType);

  private IMsCertificateAccessorService msCertificateAccessorService;
  private IClusterOrchestrationService clusterOrchestrationService;
  private IPrintServerRequestHandlerService requestHandler;

  /// <summary>
  /// Null before Initialize and after Dispose, and the null-conditional calls in SendMessage, Close
  /// and Dispose then do nothing.
  /// </summary>
  private ConnectServer commServer;
  /// <summary>
  /// The single id that all sends target, and the id the hello processor registers the incoming
  /// connection under.
  /// </summary>
  private const string ClientId = "PrintServer";
  /// <summary>
  /// Passed as the expiration to every response and error payload this service sends.
  /// </summary>
  private const int ResponseExpirationSeconds = 60;

  public PrintServerService(
    IMsCertificateAccessorService msCertificateAccessorService,
    IClusterOrchestrationService clusterOrchestrationService,
    IPrintServerRequestHandlerService requestHandler)
  {
    this.msCertificateAccessorService = msCertificateAccessorService;
    this.clusterOrchestrationService = clusterOrchestrationService;
    this.requestHandler = requestHandler;
  }

  public async Task Initialize()
  {
    Log.Debug("Creating PrintServerService on port {Port}...", MSParameterInfo.PrintServerListenPort);

    var certificateHandler = new CertificateHandler($"Server@{MSParameterInfo.PrintServerListenPort}");

    // The CA certificate is added to the handler before the server is built, because the handler's
    // validation method becomes the server's certificate callback.
    var caCertificate = await msCertificateAccessorService.FetchCaCertificate();
    certificateHandler.AddCACertificate(caCertificate);

    // The server certificate is fetched using the CA thumbprint together with this component's id.
    var cert = await msCertificateAccessorService
      .FetchWebsocketCertificate(caCertificate.Thumbprint, MSParameterInfo.ComponentId)
      .ConfigureAwait(false);

    commServer = new ConnectServer(
      MSParameterInfo.PrintServerListenPort,
      cert: cert,
      certValidation: certificateHandler.ValidateCertificateIgnoreRemoteAddress);
    commServer.OnClientDisconnected += CommServer_OnClientDisconnected;

    // Message types and their processors are registered before Start, so messages that arrive as
    // soon as the server listens already have a processor.
    MessageFactory.Register(typeof(PrintServerHello));
    MessageFactory.Register(typeof(PrintServerMessage));
    MessageProcessorFactory.GlobalInstance.Register<PrintServerHello>(OnHelloMessageReceived);
    MessageProcessorFactory.GlobalInstance.Register<PrintServerMessage>(OnQueryMessageReceived);

    commServer?.Start();

    Log.Information("Waiting for Print Server connections...");
  }

  /// <summary>
  /// Returns false only when Send throws, with the exception logged. It also returns true when no
  /// server exists, because the null-conditional call is skipped.
  /// </summary>
  public bool SendMessage(string clientId, Dratavo.Comm.Protocol.Message msg)
  {
    Log.Information("Sending message of size {DataLength} to {ClientId}",
      msg.MessageLength, clientId);
    try
    {
      commServer?.Send(clientId, msg);
      return true;
    }
    catch (Exception ex)
    {
      Log.Error(ex, "Error occurred when sending message to client {ClientId}", clientId);
    }
    return false;
  }

  /// <summary>
  /// Binds the hello's connection to ClientId, then replies with one server entry per cluster
  /// component, with mode and type converted to strings.
  /// </summary>
  private bool OnHelloMessageReceived(PrintServerHello message)
  {
    // Connection established
    commServer.RegisterClient(ClientId, message.Connection);

    var clusterCompInfos = clusterOrchestrationService.Components;

    PrintServerInitInfo messageToSend = new();

    foreach (var comp in clusterCompInfos)
    {
      messageToSend.servers.Add(new PrintServerInitInfo.MSServerInfo()
      {
        componentId = comp.ComponentId,
        componentMode = comp.ComponentMode.ToString(),
        componentType = comp.ComponentType.ToString(),
        version = comp.Version,
        disabled = comp.Disabled,
        isValid = comp.IsValid,
        host = comp.Host,
      });
    }

    SendMessage(ClientId, messageToSend);
    return true;
  }

  /// <summary>
  /// On a failed dispatch, sends an error text payload that carries the request's transaction, user
  /// and tenant ids. Returns true either way.
  /// </summary>
  private bool OnQueryMessageReceived(PrintServerMessage message)
  {
    if (!TryHandle(message, out var errorMessage))
    {
      Log.Information("Could not handle message {MessageId} from {ClientId}. {ErrorMessage}",
        message.MessageId, ClientId, errorMessage);
      SendMessage(ClientId, PrintServerMessage.CreateTextPayload(message.TransactionId, "Error", errorMessage,
                                                                 ResponseExpirationSeconds, message.UserId, message.TenantId));
    }
    return true;
  }

  private void CommServer_OnClientDisconnected(object sender, ClientDisconnectedEventArgs e)
  {
    var ipPortS = e.connection.RemoteEndPointAsString;
    Log.Information("Client {EClientId} ({ClientIpPort}): session closed",
      e.clientId, ipPortS);
  }

  internal void Close()
  {
    Log.Debug("Stopping print server service ... ");
    try
    {
      commServer?.Stop();
      Log.Debug("print server service is stopped");
    }
    catch (Exception ex)
    {
      Log.Error(ex, "Error while stopping PS comm server");
    }
  }

  /// <summary>
  /// Only "PrinterRegistryRefreshRequest" is recognised. Any other id returns false with a non-null
  /// message, as NotNullWhen(false) declares.
  /// </summary>
  private bool TryHandle(PrintServerMessage inMessage, [NotNullWhen(false)] out string? errorMessage)
  {
    switch (inMessage.MessageId)
    {
      case "PrinterRegistryRefreshRequest":
      {
        StartHandling<PrinterRegistryRefreshRequestMessagePayload, PrinterRegistryRefreshResponseMessagePayload>(
          inMessage, "PrinterRegistryRefreshResponse", requestHandler.OnPrinterRegistryRefreshRequest);
        break;
      }

      default:
      {
        errorMessage = $"Unknown message type {inMessage.MessageId}";
        return false;
      }
    }

    errorMessage = null;
    return true;
  }

  /// <summary>
  /// Deserialises the payload on the caller's thread, so a malformed payload throws out of this
  /// method and never reaches the task's catch block. The handler then runs on a pool thread that
  /// nobody awaits. Each result it yields is sent as its own message, either as a JSON response
  /// tagged with responseType or as an "error" text. An exception part-way through sends one
  /// generic error after any results already sent.
  /// </summary>
  private void StartHandling<TRequest, TResponse>(
    PrintServerMessage inMessage,
    string responseType,
    Func<TRequest, IAsyncEnumerable<IPrintServerRequestHandlerService.HandlingResult<TResponse>>> handler)
    where TResponse : class
  {
    var request = JsonSerializer.Deserialize<TRequest>(inMessage.Payload);
    Task.Run(async () =>
    {
      try
      {
        await using var enumerator = handler(request).GetAsyncEnumerator();
        while (await enumerator.MoveNextAsync())
        {
          var result = enumerator.Current;
          if (result.TryGetResult(out var response, out var error))
          {
            var responseMessage = JsonSerializer.Serialize(response);
            SendMessage(ClientId, inMessage.CreateJsonResponse(responseType, responseMessage, ResponseExpirationSeconds));
          }
          else
          {
            SendMessage(ClientId, inMessage.CreateTextResponse("error", error, ResponseExpirationSeconds));
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error during message handling.");
        SendMessage(ClientId, inMessage.CreateTextResponse("error", "Internal Server Error", ResponseExpirationSeconds));
      }
    });
  }

  /// <summary>
  /// Stops the server first, then unsubscribes and disposes it, and clears the field so later
  /// SendMessage calls become no-ops.
  /// </summary>
  public void Dispose()
  {
    Log.Debug("Disposing print server service ... ");
    Close();
    if (commServer != null)
      commServer.OnClientDisconnected -= CommServer_OnClientDisconnected;
    commServer?.Dispose();
    commServer = null;
    Log.Debug("Print Server Service is disposed");
  }
}
