/*
 * Bit flags for kinds of data connection. Each named kind is a single bit, and the mask members
 * are ORs of those bits, so one value can carry a cellular technology bit together with the
 * roaming bit. Member order in the source does not follow bit order.
 */
namespace Dratavo.TelnoNex.DataTypes
{
    public enum DataConnectionType : uint
    {
        CONNMGR_TYPE_UNKNOWN = 0,

        CONNMGR_TYPE_NIC_ETHERNET = 1 << 4,
        CONNMGR_TYPE_NIC_WIFI = 1 << 5,

        CONNMGR_TYPE_PC_USB = 1 << 16,
        CONNMGR_TYPE_PC_IR = 1 << 17,

        CONNMGR_TYPE_BLUETOOTH = 1 << 8,

        CONNMGR_TYPE_VPN = 1 << 12,

        CONNMGR_TYPE_CELLULAR_VOICE = 1 << 2,
        CONNMGR_TYPE_CELLULAR_2G = 1 << 20,

        CONNMGR_TYPE_CELLULAR_CSD = 1 << 0,
        CONNMGR_TYPE_CELLULAR_GPRS = 1 << 1,
        CONNMGR_TYPE_CELLULAR_EDGE = 1 << 21,

        CONNMGR_TYPE_CELLULAR_3G = 1 << 22,
        CONNMGR_TYPE_CELLULAR_UMTS = 1 << 23,
        CONNMGR_TYPE_CELLULAR_HSDPA = 1 << 24,
        CONNMGR_TYPE_CELLULAR_HSPAP = 1 << 25,
        CONNMGR_TYPE_CELLULAR_EHRPD = 1 << 26,
        CONNMGR_TYPE_CELLULAR_LTE = 1 << 27,

        CONNMGR_TYPE_CELLULAR_ROAMING = 1 << 30,

        /// <summary>
        /// Bits 20, 1, 21 and 0 give 0x00300003.
        /// </summary>
        CONNMGR_TYPE_CELLULAR_2G_MASK = CONNMGR_TYPE_CELLULAR_2G |
                                        CONNMGR_TYPE_CELLULAR_GPRS | CONNMGR_TYPE_CELLULAR_EDGE |
                                        CONNMGR_TYPE_CELLULAR_CSD,

        /// <summary>
        /// Bits 22 to 26 give 0x07C00000.
        /// </summary>
        CONNMGR_TYPE_CELLULAR_3G_MASK = CONNMGR_TYPE_CELLULAR_3G | CONNMGR_TYPE_CELLULAR_UMTS |
                                        CONNMGR_TYPE_CELLULAR_HSDPA | CONNMGR_TYPE_CELLULAR_HSPAP |
                                        CONNMGR_TYPE_CELLULAR_EHRPD,
        CONNMGR_TYPE_CELLULAR_4G_MASK = CONNMGR_TYPE_CELLULAR_LTE,

        /// <summary>
        /// Gives 0x0FF00003, which leaves out the voice bit (1 &lt;&lt; 2) and the roaming bit (1
        /// &lt;&lt; 30). For example, an LTE value that is roaming, 0x48000000, ANDed with this
        /// mask keeps only 0x08000000.
        /// </summary>
        CONNMGR_TYPE_CELLULAR_MASK = CONNMGR_TYPE_CELLULAR_2G_MASK |
                                     CONNMGR_TYPE_CELLULAR_3G_MASK | CONNMGR_TYPE_CELLULAR_4G_MASK
    } ;
}
