/*
 * Server connection that reports each change of its active connection status to the connection
 * event handler as an ActiveTeConnectionStatusChanged event.
 */
using System.Security.Cryptography.X509Certificates;

using Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

namespace Dratavo.Connect.Protocols.Stacks.Base.Communication;

public class TransactionEngineConnectionNG : ServerConnection
{
    public TransactionEngineConnectionNG(ServerConnectionOptions options) : base(options)
    {
    }

    protected override void OnActiveConnectionStatusChanged(IConnectionInfo connection)
    {
        // The send runs on an unawaited thread-pool task, so the override returns at once and no
        // handler exception reaches the caller.
        _ = Task.Run(async () =>
        {
            ServerConnectionEvent ackEvent = new ServerConnectionEvent
            {
                EventType = ServerConnectionEventType.ActiveTeConnectionStatusChanged
            };

            _ = await connEventHandler!.HandleMessageAsync(ackEvent, this).ConfigureAwait(false);
        });
    }
}
