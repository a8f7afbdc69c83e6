/*
 * Rejects string input whose UTF-8 encoding is too large by throwing the service's
 * invalid-argument exception with an input-size error code.
 */
using System.Text;
using Dratavo.Connect.ManagementServer.ErrorHandling.Exceptions;
using Dratavo.Connect.ManagementServer.WebEntities;

namespace Dratavo.Connect.ManagementServer.Utilities
{
    public static class InputValidationHelper
    {
        private const double MaxByteSize = 2048;
        /// <summary>
        /// Validate input string to ensure its byte size does not exceed MaxByteSize
        /// </summary>
        public static void InputStringSizeValidation(string input)
        {
            int inputByteSize = Encoding.UTF8.GetByteCount(input);
            // Sizes are counted in UTF-8 bytes, not characters, and an input of exactly 2048 bytes
            // is already rejected.
            if (inputByteSize >= MaxByteSize)
            {
                throw new InvalidArgumentException(ErrorCode.InputSizeTooLarge,
                    $"Input string size {inputByteSize} cannot exceed {MaxByteSize} bytes.");
            }
        }        
    }
}
