/*
 * Initialization outcomes with Success at zero, so a default value reads as success.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public enum ProtocolAdapterProtocolInitializationStatus
    {
        Success,
        NotInitialized,
        Fail,
        ApiInstanceRelatedFail
    }
}
