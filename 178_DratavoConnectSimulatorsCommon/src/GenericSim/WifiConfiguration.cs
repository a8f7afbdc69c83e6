namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    /// <summary>
    /// Wireless LAN settings of a generic printer: the same addressing as the wired <see cref="Network"/>
    /// (callers read and set its ipAddress).
    /// </summary>
    public class WifiConfiguration : Network
    {
    }
}
