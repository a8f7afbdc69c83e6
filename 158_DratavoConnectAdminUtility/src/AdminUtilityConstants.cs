/*
 * Static file-type filters for Avalonia file pickers, each grouping extensions under a display
 * name for certificate or backup selection dialogs.
 */
using Avalonia.Platform.Storage;

namespace Dratavo.Connect.AdminUtility;

public class AdminUtilityConstants
{
    public static readonly FilePickerFileType CertPrivateKeyPasswordProtectedFilter = new FilePickerFileType("Certificates")
    {
        Patterns = new[] {"*.pfx"}
    };

    /// <summary>
    /// Also admits .pfx, so this picker accepts the same files as the .pfx-only filter above plus
    /// plain certificate formats.
    /// </summary>
    public static readonly FilePickerFileType CertNoPrivateKeyExtensionFilter = new FilePickerFileType("Certificates")
    {
        Patterns = new[] { "*.cer", "*.cert", "*.crt", "*.der", "*.pem", "*.pfx" }
    };

    public static readonly FilePickerFileType BackupExtensionFilter = new FilePickerFileType("Backup")
    {
        Patterns = new[] { "*.backup" }
    };
}
