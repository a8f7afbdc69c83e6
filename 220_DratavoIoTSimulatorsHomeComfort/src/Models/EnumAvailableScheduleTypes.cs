namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    /// <summary>
    /// ScheduleCapabilities lists these names; ScheduleType starts with TimedNorthAmerica.
    /// </summary>
    public enum EnumAvailableScheduleTypes
    {
        TimedNorthAmerica
    }
}
