/*
 * Declares a single factory method that builds an inbound email provider from a cancellation
 * token.
 */
using System.Threading;
using Dratavo.HelpDesk.Service.Email.RestApi.Providers;

namespace Dratavo.HelpDesk.Service.Email.RestApi.Factories
{
    public interface IInboundEmailProviderFactory
    {
        IInboundEmailProvider CreateInstance(CancellationToken cancellationToken);
    }
}
