/*
 * Traffic-light device status with values 1 to 3; zero has no name.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.SystemComponentEntities
{
    public enum DeviceStatus
    {
        Green = 1,
        Yellow = 2,
        Red = 3
    }
}
