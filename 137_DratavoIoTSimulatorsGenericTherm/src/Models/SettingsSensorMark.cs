/*
 * Sensor mark choice for Settings.sensorMark, serialized by its name.
 */
namespace Dratavo.IoT.Simulators.GenericThermal.Models
{
    public enum SettingsSensorMark { MARKI, MARKII }
}
