namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    /// <summary>
    /// Fan lists these names as its allowed modes, in this order.
    /// </summary>
    public enum EnumFanMode
    {
        On,
        Auto,
        Circulate
    }
}
