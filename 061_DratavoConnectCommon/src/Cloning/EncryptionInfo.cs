/*
 * Holds three secured key strings, one for MS and two for FS, carried in the manifest.
 */
namespace Dratavo.Connect.Common.Cloning;


public class EncryptionInfo
{
    public string? MsDekSecured { get; set; }
    public string? FsKekSecured { get; set; }
    public string? FsDekSecured { get; set; }
}
