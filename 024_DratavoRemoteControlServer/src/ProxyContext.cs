using System;
using System.IO;
using Dratavo.Comm;
using Dratavo.Comm.Protocol.RemoteControl.Proxy;

namespace Dratavo.RemoteControl.Server;

/// <summary>
/// Shared state for one client-to-server proxy link. CommServer attaches it as CustomProtocol to
/// both connections.
/// </summary>
internal class ProxyContext : IProtocolHandler, IDisposable
{
    public ProxyContext(IConnection client, IConnection server)
    {
        Client = client ?? throw new ArgumentNullException(nameof(client));
        Server = server ?? throw new ArgumentNullException(nameof(server));
        // The subscription belongs to this context and is disposed along with it.
        Subscription = new Subscription();
    }

    /// <summary>
    /// Gets <see cref="IConnection"/> for the client.
    /// </summary>
    public IConnection Client { get; }

    /// <summary>
    /// Gets <see cref="IConnection"/> for the server.
    /// </summary>
    public IConnection Server { get; }

    /// <summary>
    /// Gets a <see cref="Subscription">Server to Client subscription</see>.
    /// </summary>
    public Subscription Subscription { get; }

    /// <summary>
    /// Gets or sets device id
    /// </summary>
    public string DeviceId { get; set; }
    
    /// <summary>
    /// Gets or sets device id
    /// </summary>
    public string ValraNixDeviceId { get; set; }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    public virtual void OnClosed(IConnection connection)
    {
    }

    public virtual void OnConnected(IConnection connection)
    {        
    }

    /// <summary>
    /// Returning false means the context handles no data itself. Derived classes may override this.
    /// </summary>
    public virtual bool Process(IConnection connection, Stream stream)
    {
        return false;
    }

    /// <summary>
    /// Only managed cleanup is done. When disposing is false, nothing is released.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            Subscription.Dispose();
        }
    }
}
