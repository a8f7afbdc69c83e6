/*
 * Expands macros in a string asynchronously, with cancellation support.
 */
namespace Dratavo.IoT.ManagementServer.Services.Certificate
{
    public interface IDeviceMacrosResolver
    {
        Task<string> ResolveAsync(string stringWithMacros, CancellationToken cancellationToken);
    }
}
