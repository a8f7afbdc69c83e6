namespace Dratavo.Connect.Common.Definitions.FileStoreModels
{
  /// <summary>
  /// Differentiate file uploads by their purpose.
  /// Defined purposes are used in Mobicontrol by different Mobicontrol services/components.
  /// </summary>
  public enum FileStoreFilePurpose
  {
    /// <summary>
    /// General file.
    /// </summary>
    General = 0,

    /// <summary>
    /// Files uploaded from device.
    /// </summary>
    FileFromDevice = 1,

    /// <summary>
    /// Distribution package.
    /// </summary>
    InstallerPackage = 2,

    /// <summary>
    /// Certificate file is used for deploying root certificate profiles in Mobicontrol.
    /// When a file uploaded with this purpose, FileStore service checks if it is a valid certificate.
    /// </summary>
    Certificate = 3,

    /// <summary>
    /// Firmware file.
    /// Used for storing firmware files that are used to update device firmware.
    /// </summary>
    Firmware = 4,

    /// <summary>
    /// Configuration file.
    /// By indicating purpose of a file as configuration, the service adds version information in the file's metadata.
    /// </summary>
    Configuration = 5
  }
}
