/*
 * Runs a BaseDataCollector and returns its output as a string.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dratavo.XTSocket.Common.Error;
using Dratavo.XTSocket.Error.Base;
using Dratavo.XTSocket.Transform.Collectors;

namespace Dratavo.XTSocket.Transform.Interfaces
{
    internal interface IDataCollectorController
    {
        string Execute(BaseDataCollector dataCollector);
    }
}
