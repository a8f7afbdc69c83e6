/*
 * Builds a BaseDataCollector for a single Request.
 */
using Dratavo.XTSocket.Ipc.Models;

namespace Dratavo.XTSocket.Transform.Collectors.Factories.Interfaces
{
    internal interface IDataCollectorFactory
    {
        BaseDataCollector Create(Request request);
    }
}
