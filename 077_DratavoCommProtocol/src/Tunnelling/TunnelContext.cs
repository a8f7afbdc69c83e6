namespace Dratavo.Comm.Protocol.Tunnelling
{
    /// <summary>
    /// State of a connection whose data is tunnelled elsewhere; the connection's context closes it
    /// when the connection closes.
    /// </summary>
    public abstract class TunnelContext
    {
        public abstract void Close();
    }
}
