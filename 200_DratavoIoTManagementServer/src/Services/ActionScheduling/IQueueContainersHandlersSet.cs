/*
 * Registers one handler object for one or more request types.
 */
namespace Dratavo.IoT.ManagementServer.Services.ActionScheduling
{
    public interface IQueueContainersHandlersSet
    {
        void RegisterHandler(object handler, params RequestTypeIds[] requestTypes);
    }
}
