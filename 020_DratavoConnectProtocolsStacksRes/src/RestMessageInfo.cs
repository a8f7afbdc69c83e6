/*
 * Holds the response settings of a REST message and an expiry record for bulk action requests. The
 * record carries device, API and connection-status context, and its disposal runs a
 * caller-supplied callback at most once.
 */
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities;

public class RestResponse
{
    public ResponseStatusType ResponseStatusType { get; set; }
    public ResponseTemplate ParserInput { get; set; }
    public CustomLongRunningResponse? LongRunningResponse { get; set; }
}

/// <summary>
/// Expiration entry whose Dispose triggers OnDisposeAction, letting the owner react when the entry
/// is disposed.
/// </summary>
public class RestBulkActionRequestExpirationInfo : MessageExpirationInfo
{
    private readonly object _disposeLock = new object();

    private bool _disposed;

    public RestBulkActionRequestExpirationInfo(
        long expirationTime,
        IConnectionInfo connection,
        string? deviceId,
        string? deviceType,
        string? apiId,
        string apiInstanceId,
        string connectionStatusPath,
        string connectionStatusValue,
        ReqRespDefinition messageDefinition,
        Action onDisposeAction)
        : base(expirationTime, connection)
    {
        DeviceId = deviceId;
        DeviceType = deviceType;
        ApiId = apiId;
        ApiInstanceId = apiInstanceId;
        ConnectionStatusPath = connectionStatusPath;
        ConnectionStatusValue = connectionStatusValue;
        MessageDefinition = messageDefinition;
        OnDisposeAction = onDisposeAction;
    }

    public string? DeviceId { get; set; }
    public string? DeviceType { get; set; }
    public string? ApiId { get; set; }
    public string ApiInstanceId { get; set; }
    public string ConnectionStatusPath { get; set; }
    public string ConnectionStatusValue { get; set; }
    public ReqRespDefinition MessageDefinition { get; set; }
    private Action OnDisposeAction { get; }

    protected override void Dispose(bool disposing)
    {
        // The flag is checked and set under the lock so concurrent or repeated Dispose calls run
        // the callback once. The callback itself is invoked outside the lock, whatever the value
        // of disposing.
        lock (_disposeLock)
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
        }

        OnDisposeAction();
    }
}
