using System.Net;

namespace Dratavo.ERG.Server
{
    /// <summary>
    /// Receives the response of an authentication call (null when the call failed).
    /// </summary>
    public delegate void authCallBack(WebResponse result, object state);

    /// <summary>
    /// Receives the addresses a host name resolved to.
    /// </summary>
    public delegate void dnsResolveCallback(IPAddress[] addresses, object state);
}
