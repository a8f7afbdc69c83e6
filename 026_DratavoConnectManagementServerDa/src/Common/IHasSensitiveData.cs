/*
 * Implemented by types that offer a ClearSensitiveData call.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Common
{
    public interface IHasSensitiveData
    {
        void ClearSensitiveData();
    }
}
