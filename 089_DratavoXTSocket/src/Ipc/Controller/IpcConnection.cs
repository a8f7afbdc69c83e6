/*
 * Wraps an IConnection to a producer service as a client. ConnectAsync records the program id,
 * asks the connection to connect, then checks the producer's signature, disconnecting and throwing
 * a SignatureMismatchException if the check fails. Each operation has an async form and a blocking
 * form. The async form returns null while the connection yields no request client and otherwise
 * forwards to that client. The blocking form runs the async one under a 5-second cancellation
 * token and returns null when it is cancelled. GetSchemaAsync and RequestDataAsync also reshape
 * the returned value through the deserializer.
 */
using Microsoft.Extensions.Logging;
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Error.Authentication;
using Dratavo.XTSocket.Ipc.Enums;
using Dratavo.XTSocket.Ipc.Interfaces;
using Dratavo.XTSocket.Ipc.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces;
using Dratavo.XTSocket.Transform.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.XTSocket.Ipc.Controller;

/// <summary>
/// Provides the IPC connection for XTSocket.
/// Implements the interface <see cref="Interfaces.Ipc"/>.
///
/// Calling methods synchronously are limited to 5 seconds,
/// after which tasks are considered timed out and null is returned.
/// </summary>
internal class IpcConnection : Interfaces.Ipc
{
    private IConnection connection;
    private IAuthController authController;
    private IDeserializer deserializer;
    /// <summary>
    /// Set by ConnectAsync and used only in log messages and in the exception raised when the
    /// signature check fails.
    /// </summary>
    private string programId;
    private readonly TimeSpan timeout;
    private readonly ILogger<IpcConnection> logger;

    public IpcConnection(IConnection connection, IAuthController authController, IDeserializer deserializer, ILogger<IpcConnection> logger = null)
    {
        this.connection = connection;
        this.authController = authController;
        this.deserializer = deserializer;
        // Used only by the blocking wrappers, each of which creates a new CancellationTokenSource
        // from it; the async methods rely solely on the caller's token.
        timeout = TimeSpan.FromSeconds(value: 5);
        // Falls back to a no-op logger so the log calls below need no null checks.
        this.logger = logger ?? Microsoft.Extensions.Logging.Abstractions.NullLogger<IpcConnection>.Instance;
    }

    public async Task<Interfaces.Ipc> ConnectAsync(string progId, string thumbprint, CancellationToken cancellationToken = default)
    {
        // Stored before connecting so the signature check can name the program in its logs and in
        // its exception.
        programId = progId;
        // A false result from the service connection yields null, with no signature check and no
        // disconnect.
        if (!await connection.ConnectServiceAsync(progId, cancellationToken).ConfigureAwait(false))
        {
            return null;
        }

        // Runs only after a successful connect; on a mismatch it disconnects and throws, so the
        // caller never receives this instance.
        ThrowExceptionIfSignNotValid(thumbprint);
        return this;
    }

    /// <summary>
    /// Connected means the connection currently hands out a request client, read afresh on each
    /// call through iRequest.
    /// </summary>
    public bool IsConnected() => iRequest != null;

    public bool Disconnect()
    {
        // The result of DisconnectService is not inspected; true is returned in every case.
        connection.DisconnectService();
        return true;
    }

    public XTSResponse GetSchema()
    {
        try
        {
            // The token source cancels itself after 5 seconds, and disposing it when the try ends
            // stops its timer. GetAwaiter().GetResult() rethrows the OperationCanceledException
            // unwrapped rather than inside an AggregateException, which lets the catch below see
            // it.
            using var cancellationTokenSource = new CancellationTokenSource(timeout);
            return GetSchemaAsync(cancellationTokenSource.Token).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException ex)
        {
            logger.LogWarning(ex, message: "GetSchema timed out");
            return null;
        }
    }

    public async Task<XTSResponse> GetSchemaAsync(CancellationToken cancellationToken = default)
    {
        // No request client means not connected, and null is returned instead of throwing, as in
        // every other async method here.
        if (iRequest == null)
        {
            return null;
        }

        var response = await iRequest.GetSchema(cancellationToken).ConfigureAwait(false);
        if (response == null)
        {
            return null;
        }


        var value = response.value;
        // A null value is passed back unchanged, so no schema parsing is attempted.
        if (value == null)
        {
            return response;
        }

        // The raw value is parsed into a list of Schema and serialized again, keeping the original
        // key and error. If Try yields null, the new value is the JSON text null.
        var schemas = deserializer.Try<List<Schema>>(value);
        return new XTSResponse(response.key, JsonConvert.SerializeObject(schemas), response.error);
    }

    public XTSResponse Init(JObject parameters)
    {
        try
        {
            // Same 5-second blocking pattern as GetSchema, returning null on timeout.
            using var cancellationTokenSource = new CancellationTokenSource(timeout);
            return InitAsync(parameters, cancellationTokenSource.Token).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException ex)
        {
            logger.LogWarning(ex, message: "Init timed out");
            return null;
        }
    }

    public async Task<XTSResponse> InitAsync(JObject parameters, CancellationToken cancellationToken = default)
    {
        if (iRequest == null)
        {
            return null;
        }

        return await iRequest.Init(parameters, cancellationToken).ConfigureAwait(false);
    }

    public XTSResponse GetInfo(List<Request> attributes)
    {
        try
        {
            using var cancellationTokenSource = new CancellationTokenSource(timeout);
            return GetInfoAsync(attributes, cancellationTokenSource.Token).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException ex)
        {
            logger.LogWarning(ex, message: "GetInfo timed out");
            return null;
        }
    }

    public async Task<XTSResponse> GetInfoAsync(List<Request> attributes, CancellationToken cancellationToken = default)
    {
        if (iRequest == null)
        {
            return null;
        }

        return await iRequest.GetInfo(attributes, cancellationToken).ConfigureAwait(false);
    }

    public Dictionary<string, XTSResponse> RequestData(List<Request> requests)
    {
        try
        {
            using var cancellationTokenSource = new CancellationTokenSource(timeout);
            return RequestDataAsync(requests, cancellationTokenSource.Token).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException ex)
        {
            logger.LogWarning(ex, message: "RequestData timed out");
            return null;
        }
    }

    public async Task<Dictionary<string, XTSResponse>> RequestDataAsync(List<Request> requests, CancellationToken cancellationToken = default)
    {
        if (iRequest == null)
        {
            return null;
        }

        var result = await iRequest.RequestData(requests, cancellationToken).ConfigureAwait(false);
        // The reply's value is expected to hold a JSON map from request key to response. A null
        // reply passes a null value to the deserializer.
        return deserializer.Try<Dictionary<string, XTSResponse>>(result?.value);
    }

    public XTSResponse RegisterXtsListener(XTSockListener callback, List<string> keys = null)
    {
        try
        {
            using var cancellationTokenSource = new CancellationTokenSource(timeout);
            // If the call times out, the listener may already be set on the connection, because
            // SetListener runs before the subscribe request is awaited.
            return RegisterXtsListenerAsync(callback, keys, cancellationTokenSource.Token).GetAwaiter().GetResult();;
        }
        catch (OperationCanceledException ex)
        {
            logger.LogWarning(ex, message: "RegisterXtsListener timed out");
            return null;
        }
    }

    public async Task<XTSResponse> RegisterXtsListenerAsync(XTSockListener callback, List<string> keys = null, CancellationToken cancellationToken = default)
    {
        if (iRequest == null)
        {
            return null;
        }

        // The callback is stored on the connection before subscribing, so it is in place by the
        // time the subscription is confirmed.
        connection.SetListener(callback);
        // A null key list is sent as an empty list, never as null.
        return await iRequest.Subscribe(keys ?? new List<string>(), cancellationToken).ConfigureAwait(false);
    }

    public XTSResponse SendMessage(string content)
    {
        try
        {
            using var cancellationTokenSource = new CancellationTokenSource(timeout);
            return SendMessageAsync(content, cancellationTokenSource.Token).GetAwaiter().GetResult();;
        }
        catch (OperationCanceledException ex)
        {
            logger.LogWarning(ex, message: "SendMessage timed out");
            return null;
        }
    }

    public async Task<XTSResponse> SendMessageAsync(string content, CancellationToken cancellationToken = default)
    {
        if (iRequest == null)
        {
            return null;
        }

        return await iRequest.SendMessage(content, cancellationToken).ConfigureAwait(false);
    }

    public XTSResponse UnregisterXtsListener()
    {
        try
        {
            using var cancellationTokenSource = new CancellationTokenSource(timeout);
            return UnregisterXtsListenerAsync(cancellationTokenSource.Token).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException ex)
        {
            logger.LogWarning(ex, message: "UnregisterXtsListener timed out");
            return null;
        }
    }

    public async Task<XTSResponse> UnregisterXtsListenerAsync(CancellationToken cancellationToken = default)
    {
        if (iRequest == null)
        {
            return null;
        }

        // Clearing the listener first stops local callbacks even if the unregister request fails
        // or times out.
        connection.SetListener(null);
        return await iRequest.UnregisterCallback(cancellationToken).ConfigureAwait(false);
    }

    public XTSResponse IsValidationEnabled()
    {
        try
        {
            using var cancellationTokenSource = new CancellationTokenSource(timeout);
            return IsValidationEnabledAsync(cancellationTokenSource.Token).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException ex)
        {
            logger.LogWarning(ex, message: "IsValidationEnabled timed out");
            return null;
        }
    }

    public async Task<XTSResponse> IsValidationEnabledAsync(CancellationToken cancellationToken = default)
    {
        if (iRequest == null)
        {
            return null;
        }

        return await iRequest.IsValidationEnabled(cancellationToken).ConfigureAwait(false);
    }

    public XTSResponse GetSocketVersion()
    {
        try
        {
            using var cancellationTokenSource = new CancellationTokenSource(timeout);
            return GetSocketVersionAsync(cancellationTokenSource.Token).GetAwaiter().GetResult();
        }
        catch (OperationCanceledException ex)
        {
            logger.LogWarning(ex, message: "GetSocketVersion timed out");
            return null;
        }
    }

    public async Task<XTSResponse> GetSocketVersionAsync(CancellationToken cancellationToken = default)
    {
        if (iRequest == null)
        {
            return null;
        }

        return await iRequest.GetSocketVersion(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Evaluated on each access rather than cached, so every null check and call uses whatever the
    /// connection returns at that moment.
    /// </summary>
    private IRequest.IRequestClient iRequest => connection.GetIRequest();

    /// <summary>
    /// With no thumbprint the producer must carry a trusted Dratavo certificate; with one it must
    /// match that thumbprint. Any other outcome disconnects and throws.
    /// </summary>
    private void ThrowExceptionIfSignNotValid(string thumbprint)
    {
        this.logger.LogDebug(message: "Validating signature of {programId}", programId);
        // Example: with a null thumbprint and no trusted certificate on the producer process,
        // control falls past both branches to the disconnect and throw.
        if (thumbprint == null)
        {
            if (IsDratavoSigned())
            {
                return;
            }
        }
        else if (authController.IsAuthentic(connection.GetProducerProcessData(), thumbprint))
        {
            this.logger.LogDebug($"{{programId}} has valid sign {{thumbprint}}", programId, thumbprint);
            return;
        }

        // Reached only when neither check passed; the connection is closed before throwing, and a
        // null programId is reported as Unknown.
        Disconnect();
        throw new SignatureMismatchException(programId ?? "Unknown", Common.Error.XTSStatus.XTS_E_AUTH_SIGNATURE_MISMATCH);
    }

    private bool IsDratavoSigned()
    {
        // Null process data counts as not signed; otherwise trust is checked by the producer's
        // process id.
        var processData = connection.GetProducerProcessData();
        if (processData != null && authController.HasTrustedDratavoCertificate(processData.processId))
        {
            this.logger.LogDebug($"{{programId}} has valid DRATAVO signature", programId);
            return true;
        }

        this.logger.LogDebug($"{{programId}} has invalid DRATAVO signature", programId);
        return false;
    }
}
