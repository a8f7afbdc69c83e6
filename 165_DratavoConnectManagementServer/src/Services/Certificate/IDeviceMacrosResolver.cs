/*
 * Resolves the macros in a string asynchronously and supports cancellation.
 */
namespace Dratavo.Connect.ManagementServer.Services.Certificate
{
    public interface IDeviceMacrosResolver
    {
        Task<string> ResolveAsync(string stringWithMacros, CancellationToken cancellationToken);
    }
}
