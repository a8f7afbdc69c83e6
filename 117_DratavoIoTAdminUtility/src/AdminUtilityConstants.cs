/*
 * Holds shared file-picker filters as static instances, so certificate and backup open or save
 * dialogs can reuse the same extension patterns.
 */
using Avalonia.Platform.Storage;

namespace Dratavo.IoT.AdminUtility;

public class AdminUtilityConstants
{
    public static readonly FilePickerFileType CertPrivateKeyPasswordProtectedFilter = new("Certificates")
    {
        Patterns = new List<string> { "*.pfx" }
    };

    /// <summary>
    /// Lists common public-certificate extensions and also *.pfx.
    /// </summary>
    public static readonly FilePickerFileType CertNoPrivateKeyExtensionFilter = new("Certificates")
    {
        Patterns = new List<string> { "*.cer", "*.cert", "*.crt", "*.der", "*.pem", "*.pfx" }
    };

    public static readonly FilePickerFileType BackupExtensionFilter = new("Backup")
    {
        Patterns = new List<string> { "*.backup" }
    };
}
