using System;

namespace Dratavo.HelpDesk.Service.Email.RestApi.Providers
{
    /// <summary>
    /// Receives the inbound mail of one mailbox; disposing it ends its connection.
    /// </summary>
    public interface IInboundEmailProvider : IDisposable
    {
    }
}
