namespace Dratavo.Connect.FileStoreService.Options;

/// <summary>
/// From the settings file: the component's encryption certificate (a .pfx in its Certificates
/// folder) and the key secured with it, which together decrypt the other secured settings.
/// </summary>
public class EncryptionOptions
{
    public string EncryptionCertificateFileName { get; set; }
    public string encryptionKeySecured { get; set; }
}
