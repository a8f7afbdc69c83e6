/*
 * Implemented by objects that can wipe their sensitive fields when asked.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Common
{
    public interface IHasSensitiveData
    {
        void ClearSensitiveData();
    }
}
