/*
 * Classifies a DataConnectionType flag value by masking it with one or more of its flag constants.
 * Most predicates return true when any tested bit is set, so a value that combines several
 * connection kinds can satisfy several of them at once. A zero value satisfies none of them.
 */
namespace Dratavo.TelnoNex.DataTypes
{
    public static class DataConnectionTypeExtension
    {
        #region Methods

        public static bool IsCellular2G(this DataConnectionType conn)
        {
            return (conn & DataConnectionType.CONNMGR_TYPE_CELLULAR_2G_MASK) != 0;
        }

        public static bool IsCellular3G(this DataConnectionType conn)
        {
            return (conn & DataConnectionType.CONNMGR_TYPE_CELLULAR_3G_MASK) != 0;
        }

        /// <summary>
        /// Unlike the 2G and 3G checks, this tests the single LTE flag rather than a mask.
        /// </summary>
        public static bool IsCellular4G(this DataConnectionType conn)
        {
            return (conn & DataConnectionType.CONNMGR_TYPE_CELLULAR_LTE) != 0;
        }

        public static bool IsCellular(this DataConnectionType conn)
        {
            return (conn & DataConnectionType.CONNMGR_TYPE_CELLULAR_MASK) != 0;
        }

        /// <summary>
        /// Returns true for any nonzero value that has none of the five listed non-cellular flags
        /// set; the cellular bits themselves are not tested.
        /// </summary>
        public static bool IsCellularOnly(this DataConnectionType conn)
        {
            return conn != 0
                && (conn & (DataConnectionType.CONNMGR_TYPE_NIC_ETHERNET | DataConnectionType.CONNMGR_TYPE_PC_USB | DataConnectionType.CONNMGR_TYPE_PC_IR
                    | DataConnectionType.CONNMGR_TYPE_NIC_WIFI | DataConnectionType.CONNMGR_TYPE_BLUETOOTH)) == 0;
        }

        public static bool IsEthernet(this DataConnectionType conn)
        {
            // USB-to-PC links count as Ethernet here.
            return (conn & (DataConnectionType.CONNMGR_TYPE_NIC_ETHERNET | DataConnectionType.CONNMGR_TYPE_PC_USB)) != 0;
        }

        public static bool IsWifi(this DataConnectionType conn)
        {
            // Bluetooth links count as Wi-Fi here.
            return (conn & (DataConnectionType.CONNMGR_TYPE_NIC_WIFI | DataConnectionType.CONNMGR_TYPE_BLUETOOTH)) != 0;
        }

        public static bool IsVpn(this DataConnectionType conn)
        {
            return (conn & DataConnectionType.CONNMGR_TYPE_VPN) != 0;
        }

        public static bool IsRoaming(this DataConnectionType conn)
        {
            return (conn & DataConnectionType.CONNMGR_TYPE_CELLULAR_ROAMING) != 0;
        }

        #endregion
    }
}
