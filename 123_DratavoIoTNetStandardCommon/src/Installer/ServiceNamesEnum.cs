namespace Dratavo.IoT.NetStandardCommon.Installer
{
    /// <summary>
    /// Enum to keep track of all services names, used in the windows installer.
    /// </summary>
    public enum ServiceNamesEnum
    {
        /// <summary>
        /// The member names are used as Windows service names, so renaming one changes which
        /// service the installer targets.
        /// </summary>
        SOTICONNECTMS,
        SOTICONNECTPAREST,
        SOTICONNECTPAMQTT,
        SOTICONNECTPAMQTTRPC,
        SOTICONNECTPASNMP,
        SOTICONNECTLS,
        SOTICONNECTSIMHC,
        SOTICONNECTSIMHUE,
        SOTICONNECTSIMMQTTPRINT,
        SOTICONNECTSIMMQTTSENS,
        SOTICONNECTFSS,
        SOTICONNECTSIMGENTHERMAL,
        SOTICONNECTSIMMQTTRPCZEBRA,
        SOTICONNECTDATABASE
    }
}
