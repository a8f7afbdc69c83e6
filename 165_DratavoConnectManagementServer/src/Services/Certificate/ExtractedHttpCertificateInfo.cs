/*
 * Holds the raw bytes and password of an extracted HTTP certificate, plus whether those bytes came
 * from a certificate store.
 */
namespace Dratavo.Connect.ManagementServer.Services.Certificate;

public class ExtractedHttpCertificateInfo
{
    public byte[] CertificateBytes { get; }
    public string Password { get; }
    public bool LoadedFromStore { get; }

    public ExtractedHttpCertificateInfo(byte[] certificateBytes, string password, bool loadedFromStore)
    {
        CertificateBytes = certificateBytes;
        Password = password;
        LoadedFromStore = loadedFromStore;
    }
}
