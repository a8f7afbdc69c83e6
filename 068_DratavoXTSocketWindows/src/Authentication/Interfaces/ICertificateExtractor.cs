using System.Security.Cryptography.Pkcs;

namespace Dratavo.XTSocket.Windows.Authentication.Interfaces;

/// <summary>
/// Reads the signature embedded in a signed file; null when the file carries none.
/// </summary>
internal interface ICertificateExtractor
{
    SignedCms ExtractSignedCms(string filePath);
}
