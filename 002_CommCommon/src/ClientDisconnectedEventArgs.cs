/*
 * Carries the closed connection and the client id matched to it, which may be null.
 */
using Dratavo.Comm;

namespace CommCommon;

public class ClientDisconnectedEventArgs
{
    public IConnection connection;
    public string clientId;
}
