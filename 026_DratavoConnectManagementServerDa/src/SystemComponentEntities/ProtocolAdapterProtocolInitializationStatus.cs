/*
 * Initialization outcome; Success is 0, so a default value reads as success.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities
{
    public enum ProtocolAdapterProtocolInitializationStatus
    {
        Success = 0,
        NotInitialized,
        Fail,
        ApiInstanceRelatedFail
    }
}
