/*
 * Holds raw certificate bytes, their accompanying password, and whether they were loaded from a
 * certificate store, exposed through read-only properties.
 */
namespace Dratavo.IoT.ManagementServer.Services.Certificate;

public class ExtractedHttpCertificateInfo(byte[] certificateBytes, string password, bool loadedFromStore)
{
    public byte[] CertificateBytes { get; } = certificateBytes;

    public string Password { get; } = password;

    public bool LoadedFromStore { get; } = loadedFromStore;
}
