/*
 * Keeps the device, API and connection-status data and the response definition of one pending
 * request, alongside the expiration time and connection held by the base class. Disposing runs a
 * callback that the creator supplies. The lock lets only the first Dispose call through, so
 * repeated or concurrent disposals run that callback at most once.
 */
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities;

public class RestBulkActionRequestExpirationInfo : MessageExpirationInfo
{
    private bool _disposed;
    private readonly object _disposeLock = new object();

    /// <summary>
    /// Contains information about request during its waiting for response life-time. 
    /// </summary>
    public RestBulkActionRequestExpirationInfo(long expirationTime, IConnectionInfo connection,
        string deviceId, string deviceType, string apiId, string apiInstanceId,
        string connectionStatusPath, string connectionStatusValue, ReqRespDefinition messageDefinition,
        Action onDisposeAction) : base(expirationTime, connection)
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

    public string DeviceId { get; set; }
    public string DeviceType { get; set; }
    public string ApiId { get; set; }
    public string ApiInstanceId { get; set; }
    public string ConnectionStatusPath { get; set; }
    public string ConnectionStatusValue { get; set; }
    public ReqRespDefinition MessageDefinition { get; set; }

    /// <summary>
    /// Invoked without a null check, so the constructor must be given a non-null action.
    /// </summary>
    private Action OnDisposeAction { get; }
    
    protected override void Dispose(bool disposing)
    {
        // Checking and setting _disposed inside one lock stops two threads from both seeing false
        // and both running the callback.
        lock (_disposeLock)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
        }
        // Runs after the lock is released so a slow or re-entrant callback does not hold
        // _disposeLock; the flag already limits it to one call.
        OnDisposeAction();
    }
}
