namespace Dratavo.IoT.Simulators.HomeComfort.Models
{
    /// <summary>
    /// Thermostat lists these names as its allowed modes; a new thermostat starts in Cool.
    /// </summary>
    public enum EnumThermostatAllowedMode
    {
        Heat,
        Off,
        Cool
    }
}
