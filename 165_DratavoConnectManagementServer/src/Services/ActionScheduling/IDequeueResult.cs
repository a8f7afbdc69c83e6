/*
 * A dequeued unit of work, run by awaiting ProcessAsync.
 */
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public interface IDequeueResult
{
    Task ProcessAsync();
}
