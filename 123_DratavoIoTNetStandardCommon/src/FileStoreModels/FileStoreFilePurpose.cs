namespace Dratavo.IoT.NetStandardCommon.FileStoreModels
{
    /// <summary>
    /// General is the default value zero.
    /// </summary>
    public enum FileStoreFilePurpose
    {
        /// <summary>
        /// Indicates a general purpose file. Should be used in most cases.
        /// </summary>
        General,

        /// <summary>
        /// Indicates a file that comes from a device.
        /// </summary>
        FileFromDevice
    }
}
