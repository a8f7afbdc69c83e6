using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Internal interface to provide an option of off-process background buffer creation
/// </summary>
internal interface IBackgroundBufferBase
{
    /// <summary>
    /// Starts the buffer's processing; until this is called, added items are not processed.
    /// </summary>
    Task ActivateAsync();
}
