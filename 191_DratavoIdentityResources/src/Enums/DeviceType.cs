namespace Dratavo.Identity.Resources.Enums
{
    /// <summary>
    /// Device types
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Barcode reader
        /// </summary>
        BARCODE = 1,

        /// <summary>
        /// NFC reader
        /// </summary>
        NFC = 2
    }
}
