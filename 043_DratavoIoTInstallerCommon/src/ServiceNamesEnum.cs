/*
 * Lists nine service identifiers as enum constants, with no explicit values assigned to any.
 */
namespace Dratavo.IoT.Installer.Common
{
    public enum ServiceNamesEnum
    {
        SOTICONNECTMS,
        SOTICONNECTPAREST,
        SOTICONNECTPAMQTT,
        SOTICONNECTLS,
        SOTICONNECTSIMHC,
        SOTICONNECTSIMHUE,
        SOTICONNECTSIMMQTTPRINT,
        SOTICONNECTSIMMQTTSENS,
        SOTICONNECTFSS
    }
}
