/*
 * An IConnectionsHandler whose lifecycle and update methods do nothing and report success; each
 * processed JSON message is written to the console and then passed to the constructor's callback.
 */
namespace Dratavo.Connect.Protocols.Utilities.PACommon.Connections;

public class TestConnection(Action<string> callback) : IConnectionsHandler 
{
    private IConnectionsMessageHandler handler;

    public void Close()
    {
    }

    public void Init()
    {
    }

    public bool UpdateConnectionsCollection(IEnumerable<ServerInfo> endpoints)
    {
        return true;
    }

    public async Task ProcessMessageAsync(IConnectionInfo connection, string json)
    {
        await Console.Out.WriteLineAsync(json).ConfigureAwait(false);
        callback(json);
    }

    public void SetMsgHandler(IConnectionsMessageHandler handler)
    {
        this.handler = handler;
    }

    public void Start()
    {
    }
}
