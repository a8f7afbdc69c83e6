/*
 * Registers one handler object for any number of request types.
 */
namespace Dratavo.Connect.ManagementServer.Services.ActionScheduling;

public interface IQueueContainersHandlersSet
{
    void RegisterHandler(object handler, params RequestTypeIds[] requestTypes);
}
