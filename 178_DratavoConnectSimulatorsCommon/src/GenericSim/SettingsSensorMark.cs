/*
 * Sensor mark types; MARKI is 0 and MARKII is 1.
 */
namespace Dratavo.Connect.Simulators.Common.GenericSim;

public enum SettingsSensorMark
{
    MARKI,
    MARKII
}
