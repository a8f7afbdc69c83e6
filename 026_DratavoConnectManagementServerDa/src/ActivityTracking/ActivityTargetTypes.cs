/*
 * Target kinds as short values: Device is 1, UnknownDevice 2, and the zero default is Unknown.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.ActivityTracking
{
    public enum ActivityTargetTypes : short
    {
        Unknown = 0,
        Device,
        UnknownDevice
    }
}
