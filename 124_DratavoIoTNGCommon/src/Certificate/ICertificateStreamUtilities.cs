/*
 * Contract for an async attempt to copy certificate bytes to a file.
 */
using System.Threading.Tasks;

namespace Dratavo.IoT.NGCommon.Certificate
{
    public interface ICertificateStreamUtilities
    {
        Task<bool> TryCopyCertificateByteDataToFile(SaveProtectedCertificateDto dto);
    }
}
