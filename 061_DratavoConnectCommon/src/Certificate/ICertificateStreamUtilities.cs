/*
 * Writes the certificate bytes described by a DTO to a file and reports success as a bool.
 */
using System.Threading.Tasks;

namespace Dratavo.Connect.Common.Certificate;

public interface ICertificateStreamUtilities
{
	Task<bool> TryCopyCertificateByteDataToFile(SaveProtectedCertificateDto dto);
}
