/*
 * Protocol kinds, numbered 0 to 5 in declaration order.
 */
namespace Dratavo.IoT.NetStandardCommon.Certificate
{
    public enum Protocol
    {
        Ssl,
        Http,
        Websocket,
        Mqtt,
        MsCluster,
        FsApiToken,
    }
}
