/*
 * One link of a handler chain: it is given its next handler and processes a request with settings
 * asynchronously.
 */
namespace Dratavo.Connect.Protocols.Stacks.Base;

public interface ILinkedHandler<TData, TSettings>
{
    void SetNextHandler(ILinkedHandler<TData, TSettings> handler);

    Task<TData> HandleChainedRequestAsync(TData request, TSettings settings);
}
