namespace Dratavo.Connect.Simulators.Common.GenericSim
{
    /// <summary>
    /// Wi-Fi security section of a printer ("WifiSecurity"); nothing reads or sets a field of it, so
    /// it serializes as an empty object.
    /// </summary>
    public class WifiSecurity
    {
    }
}
