/*
 * Contract for writing certificate bytes to a file, reporting success as a bool.
 */
namespace Dratavo.IoT.Common.Certificate;

public interface ICertificateStreamUtilities
{
	Task<bool> TryCopyCertificateByteDataToFile(SaveProtectedCertificateDto dto);
}
