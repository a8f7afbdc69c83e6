/*
 * Builds one BaseDataCollector covering a whole list of Request attributes.
 */
using System.Collections.Generic;
using Dratavo.XTSocket.Ipc.Models;

namespace Dratavo.XTSocket.Transform.Collectors.Factories.Interfaces
{
    internal interface IInfoCollectorFactory
    {
        BaseDataCollector Create(List<Request> attributes);
    }
}
