/*
 * Rejects strings whose UTF-8 encoding is too large, throwing the server's invalid-argument
 * exception with an error code.
 */
using Dratavo.IoT.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.IoT.ManagementServer.WebEntities;
using System.Text;

namespace Dratavo.IoT.ManagementServer.Utilities
{
    public static class InputValidationHelper
    {
        private const double MaxByteSize = 2048;

        public static void InputStringSizeValidation(string input)
        {
            int inputByteSize = Encoding.UTF8.GetByteCount(input);
            // Bytes are counted, not characters: a 2048-byte input is already rejected, and
            // multibyte characters reach the limit sooner.
            if (inputByteSize >= MaxByteSize)
            {
                throw new InvalidArgumentException(ErrorCode.InvalidInputParameter, $"Input string size {inputByteSize} cannot exceed {MaxByteSize} bytes.");
            }
        }
    }
}
